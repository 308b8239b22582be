/*
 * Lists material labels for prompts as a single ordered static list, running from single materials
 * through finishes to paired combinations, with emoji headings that group entries in source only.
 */
using System.Collections.Generic;

namespace DorteTor.PromptsGenerator.Image.Data
{
    public static class Materials
    {
        /// <summary>
        /// Holds 80 labels: 9 primary, 14 natural, 10 composite, 8 metal, 9 sustainable, 10
        /// interior and 20 paired, so index 0 is "Concrete" and index 79 is "Timber and Rammed
        /// Earth". Each paired entry, such as "Glass and Steel", is one string, separate from the
        /// single labels "Glass" and "Steel", and each pair is written in one order only, so "Steel
        /// and Glass" is absent. Single labels recur inside pairs, for example "Corten Steel" in
        /// "Concrete and Corten Steel". Readonly keeps the field from being reassigned, and the
        /// IReadOnlyList type gives readers no way to edit it.
        /// </summary>
        public static readonly IReadOnlyList<string> Values = new[]
        {
            // 🧱 Primary Building Materials
            "Concrete",
            "Exposed Concrete",
            "Polished Concrete",
            "Glass",
            "Structural Glass",
            "Steel",
            "Corten Steel",
            "Brushed Aluminum",
            "Titanium",

            // 🪵 Natural Materials
            "Wood",
            "Reclaimed Wood",
            "Bamboo",
            "Cork",
            "Rammed Earth",
            "Adobe",
            "Stone",
            "Granite",
            "Marble",
            "Travertine",
            "Slate",
            "Sandstone",
            "Brick",
            "Terracotta",

            // 🏗 Composite & Modern Materials
            "Translucent Composite",
            "Carbon Fiber",
            "Fiberglass",
            "ETFE Membrane",
            "Polycarbonate",
            "Acrylic",
            "Ceramic",
            "Porcelain Tile",
            "Resin",
            "Epoxy Flooring",

            // 🏭 Metals & Surface Finishes
            "Copper",
            "Bronze",
            "Brass",
            "Zinc Cladding",
            "Stainless Steel",
            "Galvanized Steel",
            "Perforated Metal",
            "Mesh Panels",

            // 🌿 Sustainable / Future Materials
            "Recycled Plastic",
            "Bio-Concrete",
            "Hempcrete",
            "Mycelium",
            "Straw Bale",
            "Green Roof Substrate",
            "Photovoltaic Glass",
            "Smart Materials",
            "Phase-Change Material",

            // 🪞 Interior Materials
            "Plaster",
            "Gypsum Board",
            "Stucco",
            "Wallpaper",
            "Textile Panels",
            "Leather Upholstery",
            "Acoustic Foam",
            "Fabric Wall Covering",
            "Vinyl Flooring",
            "Laminate",

            // 🧩 Mixed / Parametric Combinations
            "Glass and Steel",
            "Concrete and Glass",
            "Brick and Wood",
            "Stone and Timber",
            "Steel and Timber",
            "Concrete and Timber",
            "Glass and Timber",
            "Brick and Concrete",
            "Marble and Brass",
            "Wood and Leather",
            "Glass and Aluminum",
            "Steel and Concrete",
            "Brick and Steel",
            "Wood and Stone",
            "Glass and Copper",
            "Concrete and Corten Steel",
            "Glass and Carbon Fiber",
            "Bamboo and Concrete",
            "Glass and Photovoltaic Panels",
            "Timber and Rammed Earth"
        };
    }
}
