/*
 * Holds the fixed building-typology labels that BuildingTypeComponent offers, as one ordered
 * static list grouped under heading comments; the groups exist only in source, and the array
 * itself is flat.
 */
using System.Collections.Generic;

namespace DorteTor.PromptsGenerator.Image.Data
{
    /// <summary>
    /// Static and stateless, so every reader shares the one array, which is built once before its
    /// first use.
    /// </summary>
    public static class BuildingTypes
    {
        /// <summary>
        /// Holds 80 labels in the order written, from index 0 "Museum" to index 79 "Biotech
        /// Campus", and inserting a label shifts the index of every later one. Readonly stops the
        /// field from being reassigned, and the IReadOnlyList type gives callers no add, remove or
        /// set members. Some labels appear word for word in other lists: "Skyscraper", "Residential
        /// Tower", "Townhouse", "Cultural Center" and "Outdoor Amphitheater" in Subjects, and
        /// "Metaverse Architecture" in Styles, so renaming one here leaves the others unchanged.
        /// </summary>
        public static readonly IReadOnlyList<string> Values = new[]
        {
            // 🏛 Cultural & Public
            "Museum",
            "Library",
            "Opera House",
            "Cultural Center",

            "University",
            "School",
            "Theater",
            "Concert Hall",
            "Exhibition Hall",
            "Convention Center",

            // 🏠 Residential
            "Villa",
            "Residential Tower",
            "Townhouse",
            "Apartment Complex",
            "Penthouse",
            "Loft Building",
            "Housing Estate",
            "Mixed-Use Development",
            "Co-Living Space",
            "Retirement Home",

            // 🏢 Commercial
            "Office Building",
            "Hotel",
            "Shopping Mall",
            "Retail Store",
            "Restaurant",
            "Cafe",
            "Resort",
            "Business Park",
            "Data Center",
            "Corporate Headquarters",
            "Skyscraper",

            // 🚉 Transportation
            "Airport",
            "Train Station",
            "Bus Terminal",
            "Metro Station",
            "Harbor Terminal",
            "Bridge Structure",
            "Tunnel Entrance",
            "Parking Garage",
            "Transit Hub",

            // 🕌 Religious & Civic
            "Mosque",
            "Church",
            "Cathedral",
            "Temple",
            "Synagogue",
            "Shrine",
            "Monastery",
            "Pagoda",
            "Chapel",
            "Meditation Center",

            // 🏋 Sports & Recreation
            "Sports Arena",
            "Stadium",
            "Aquatic Center",
            "Gymnasium",
            "Ice Rink",
            "Golf Clubhouse",
            "Community Center",
            "Playground Pavilion",
            "Recreational Park Facility",
            "Outdoor Amphitheater",

            // 🏗 Experimental / Parametric / Digital
            "Pavilion",
            "Parametric Pavilion",
            "Experimental Structure",
            "Temporary Installation",
            "Pop-Up Pavilion",
            "Generative Architecture Hub",
            "Virtual Reality Space",
            "Augmented Reality Pavilion",
            "Metaverse Architecture",
            "Sustainable Prototype",

            // 🧬 Science & Healthcare
            "Healthcare Facility",
            "Hospital",
            "Clinic",
            "Research Laboratory",
            "Pharmaceutical Plant",
            "Wellness Center",
            "Rehabilitation Facility",
            "Emergency Center",
            "Veterinary Hospital",
            "Biotech Campus"
        };
    }
}
