/*
 * Holds the subject labels that SubjectComponent copies into its options, in one ordered static
 * list whose blank lines group entries in source only and carry no headings.
 */
using System.Collections.Generic;

namespace DorteTor.PromptsGenerator.Image.Data
{
    public static class Subjects
    {
        /// <summary>
        /// Holds 71 labels that mix rooms, outdoor spaces, whole buildings and drawing views such
        /// as "Masterplan", "Section Perspective" and "Axonometric View"; index 0 is "Architectural
        /// Exterior" and index 70 is "Parking Structure", and adding a label mid-list moves every
        /// later index by one. "Skyscraper", "Residential Tower", "Townhouse", "Cultural Center"
        /// and "Outdoor Amphitheater" are spelled the same as in BuildingTypes, so the two
        /// dropdowns share those entries. Readonly fixes the field, and the IReadOnlyList type
        /// leaves readers no way to add or replace items.
        /// </summary>
        public static readonly IReadOnlyList<string> Values = new[]
        {
            "Architectural Exterior",
            "Interior Space",
            "Facade Detail",
            "Atrium",
            "Lobby",
            "Bedroom",
            "Living Room",
            "Kitchen",
            "Bathroom",

            "Office Interior",
            "Urban Plaza",
            "Landscape Design",
            "Roof Garden",

            "Staircase",
            "Courtyard",
            "Conceptual Pavilion",
            "Parametric Structure",
            "Furniture Design",

            "Masterplan",
            "Section Perspective",
            "Axonometric View",
            "Dining Room",
            "Home Office",
            "Walk-in Closet",
            "Hallway",
            "Basement Lounge",
            "Penthouse Suite",

            "Studio Apartment",
            "Loft Interior",
            "Open-plan Living",
            "Double-height Space",
            "Skyscraper",
            "Residential Tower",
            "Townhouse",
            "Villa Exterior",
            "Cottage",
            "Mountain Cabin",
            "Beach House",
            "Industrial Warehouse",

            "Cultural Center",
            "Sports Complex",
            "Hotel Lobby",
            "Resort Villa Interior",
            "Conference Room",
            "Auditorium Interior",
            "Library Reading Hall",
            "Museum Gallery",

            "Retail Store Interior",
            "Restaurant Dining Hall",
            "Cafe Interior",
            "Hospital Ward",

            "Elevator Lobby",
            "Escalator Hall",
            "Bridge Connection",
            "Corridor Network",
            "Entrance Canopy",

            "Reception Desk Area",
            "Waiting Lounge",
            "Transit Hub Interior",
            "Airport Terminal Hall",
            "Train Station Concourse",

            "Garden Pavilion",
            "Pergola",
            "Terrace",
            "Balcony",
            "Veranda",
            "Outdoor Amphitheater",
            "Swimming Pool Deck",
            "Playground",
            "Sports Court",
            "Parking Structure"
        };
    }
}
