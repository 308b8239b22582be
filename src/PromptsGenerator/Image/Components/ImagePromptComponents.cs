/*
 * Defines the dropdown components for image prompts. Each class passes a display name, nickname
 * and description to the PromptDropdownComponent base constructor. Each then overrides the same
 * five members: ribbon exposure, a fixed component GUID, an icon from the project resources, the
 * category key its choice is tagged with, and the list of choices. Three components copy their
 * choices from the Styles, LightingData and Materials classes, while the rest declare them inline.
 * None of the classes declares fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using DorteTor.PromptsGenerator.Base;
using DorteTor.PromptsGenerator.Image.Data;

namespace DorteTor.PromptsGenerator.Image.Components
{
    /// <summary>
    /// Tags its choice with the category key "Style", which is the same string the architectural
    /// presets use for style tokens.
    /// </summary>
    public class ArchitecturalStyleComponent : PromptDropdownComponent
    {
        public ArchitecturalStyleComponent()
            : base("Architectural Style", "ArchStyle", "Architectural design language.") { }
        /// <summary>
        /// Tertiary exposure places the component in the third group of its Grasshopper ribbon
        /// panel, the same group as every other component in this file.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        /// <summary>
        /// Grasshopper identifies a component in saved definitions by this GUID, so it must not
        /// change and must differ from every other component's GUID. The getter rebuilds the same
        /// value from the literal on each call.
        /// </summary>
        public override Guid ComponentGuid => new Guid("B2222222-2222-2222-2222-222222222222");
        protected override Bitmap Icon => DorteTor.Properties.Resources.ArchitecturalStyleComponent;
        protected override string PromptCategory => "Style";
        /// <summary>
        /// Copies Styles.Values into a new list on every read, so changes made to the returned list
        /// do not reach the source collection.
        /// </summary>
        protected override List<string> Values => new List<string>(Styles.Values);
    }

    public class LightingComponent : PromptDropdownComponent
    {
        public LightingComponent()
            : base("Lighting", "Lighting", "Scene lighting conditions.") { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("B3333333-3333-3333-3333-333333333333");
        protected override Bitmap Icon => DorteTor.Properties.Resources.LightingComponent;
        protected override string PromptCategory => "Lighting";
        /// <summary>
        /// Like the style component, copies LightingData.Values into a new list on every read,
        /// under the key "Lighting".
        /// </summary>
        protected override List<string> Values => new List<string>(LightingData.Values);
    }

    public class MoodComponent : PromptDropdownComponent
    {
        public MoodComponent()
            : base("Mood", "Mood", "Overall visual mood and atmosphere.") { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("B4444444-4444-4444-4444-444444444444");
        protected override Bitmap Icon => DorteTor.Properties.Resources.MoodComponent;
        protected override string PromptCategory => "Mood";
        /// <summary>
        /// Each read allocates a new list with these fifteen values in this order. "Cinematic",
        /// "Peaceful", "Experimental" and "Dark" also appear as Mood tokens in the architectural
        /// presets.
        /// </summary>
        protected override List<string> Values => new List<string>
        {
            "Cinematic","Atmospheric","Dreamlike","Minimal","Luxury","Elegant",
            "Dark","Mystical","Peaceful","Experimental","Nostalgic","Dramatic",
            "Serene","Mysterious","Vibrant"
        };
    }

    /// <summary>
    /// "Macro Lens" appears both in this list and in LensComponent. Each choice is tagged with its
    /// own component's key, "Camera" or "Lens", so the two stay distinct.
    /// </summary>
    public class CameraComponent : PromptDropdownComponent
    {
        public CameraComponent()
            : base("Camera", "Camera", "Camera angle and shot type.") { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("B5555555-5555-5555-5555-555555555555");
        protected override Bitmap Icon => DorteTor.Properties.Resources.CameraComponent;
        protected override string PromptCategory => "Camera";
        protected override List<string> Values => new List<string>
        {
            "Architectural Photography","Aerial View","Human Eye View","Wide Angle",
            "Ultra Wide","Isometric","Eye Level","Bird Eye View","Drone Shot",
            "Close Up","Macro Lens","Tilt Shift","Worm Eye View","Three-Quarter View",
            "Perspective Section"
        };
    }

    public class LensComponent : PromptDropdownComponent
    {
        public LensComponent()
            : base("Lens", "Lens", "Camera lens focal length / type.") { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("BDDDDDDD-DDDD-DDDD-DDDD-DDDDDDDDDDDD");
        protected override Bitmap Icon => DorteTor.Properties.Resources.LensComponent;
        /// <summary>
        /// Keys its choice as "Lens". Its list mixes focal lengths such as "35mm Lens" with lens
        /// types such as "Fisheye Lens".
        /// </summary>
        protected override string PromptCategory => "Lens";
        protected override List<string> Values => new List<string>
        {
            "14mm Lens","24mm Lens","35mm Lens","50mm Lens","85mm Lens","135mm Lens",
            "Fisheye Lens","Tilt Shift Lens","Macro Lens","Anamorphic Lens","Telephoto Lens","16mm Lens"
        };
    }

    public class CompositionComponent : PromptDropdownComponent
    {
        public CompositionComponent()
            : base("Composition", "Composition", "Image compositional technique.") { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("BEEEEEEE-EEEE-EEEE-EEEE-EEEEEEEEEEEE");
        protected override Bitmap Icon => DorteTor.Properties.Resources.CompositionComponent;
        protected override string PromptCategory => "Composition";
        /// <summary>
        /// "Cinematic Framing" and "Symmetrical Composition" appear exactly as written here in the
        /// Composition tokens of the architectural presets.
        /// </summary>
        protected override List<string> Values => new List<string>
        {
            "Centered Composition","Rule Of Thirds","Symmetrical Composition",
            "Asymmetrical Composition","Leading Lines","Framed Composition",
            "Minimal Composition","Layered Depth","Foreground Framing","Wide Composition",
            "Vertical Composition","Cinematic Framing","Golden Ratio","Diagonal Composition"
        };
    }

    public class MaterialComponent : PromptDropdownComponent
    {
        public MaterialComponent()
            : base("Material", "Material", "Primary architectural material.") { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("B6666666-6666-6666-6666-666666666666");
        protected override Bitmap Icon => DorteTor.Properties.Resources.MaterialComponent;
        protected override string PromptCategory => "Material";
        /// <summary>
        /// Copies Materials.Values into a new list on every read, under the key "Material". Several
        /// presets use this category more than once.
        /// </summary>
        protected override List<string> Values => new List<string>(Materials.Values);
    }

    public class EnvironmentComponent : PromptDropdownComponent
    {
        public EnvironmentComponent()
            : base("Environment", "Environment", "Site and environmental context.") { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("B7777777-7777-7777-7777-777777777777");
        protected override Bitmap Icon => DorteTor.Properties.Resources.EnvironmentComponent;
        protected override string PromptCategory => "Environment";
        /// <summary>
        /// Eighteen inline choices. "Dense Urban Context", "Minimal Desert Landscape", "Waterfront"
        /// and "Futuristic City" appear exactly as written here as Environment tokens in the
        /// architectural presets.
        /// </summary>
        protected override List<string> Values => new List<string>
        {
            "Dense Urban Context","Minimal Desert Landscape","Mountain Landscape",
            "Forest Environment","Coastal Environment","Waterfront","Tropical Landscape",
            "Futuristic City","Historic Urban Fabric","Industrial District","Countryside",
            "Snow Landscape","Floating Environment","Mars Landscape","Abstract Void",
            "Suburban Context","Riverside","Cliffside"
        };
    }

    public class WeatherComponent : PromptDropdownComponent
    {
        public WeatherComponent()
            : base("Weather", "Weather", "Atmospheric weather conditions.") { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("B8888888-8888-8888-8888-888888888888");
        protected override Bitmap Icon => DorteTor.Properties.Resources.WeatherComponent;
        protected override string PromptCategory => "Weather";
        /// <summary>
        /// "Sunny", "Overcast" and "Rainy" also appear as Weather tokens in the architectural
        /// presets.
        /// </summary>
        protected override List<string> Values => new List<string>
        {
            "Sunny","Overcast","Rainy","Stormy","Foggy","Misty","Snowy",
            "Dusty Atmosphere","Humid Tropical Air","Thunderstorm","Clear Sky",
            "Dramatic Clouds","Sandstorm","Post Rain Atmosphere","Hazy"
        };
    }

    public class TimeOfDayComponent : PromptDropdownComponent
    {
        public TimeOfDayComponent()
            : base("Time Of Day", "Time", "Time of day for natural lighting.") { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("B9999999-9999-9999-9999-999999999999");
        protected override Bitmap Icon => DorteTor.Properties.Resources.TimeOfDayComponent;
        /// <summary>
        /// The key "TimeOfDay" has no spaces, unlike the display name "Time Of Day", and it matches
        /// the category string the Night Urban Scene preset uses.
        /// </summary>
        protected override string PromptCategory => "TimeOfDay";
        protected override List<string> Values => new List<string>
        {
            "Sunrise","Morning","Midday","Afternoon","Golden Hour","Sunset",
            "Blue Hour","Night","Midnight","Dawn","Dusk"
        };
    }

    public class RenderStyleComponent : PromptDropdownComponent
    {
        public RenderStyleComponent()
            : base("Render Style", "RenderStyle", "Visual rendering / output style.") { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("BAAAAAAA-AAAA-AAAA-AAAA-AAAAAAAAAAAA");
        protected override Bitmap Icon => DorteTor.Properties.Resources.RenderStyleComponent;
        protected override string PromptCategory => "RenderStyle";
        /// <summary>
        /// Eighteen inline choices. "Photorealistic", "Architectural Visualization", "Cinematic
        /// Render" and "Sci Fi Concept Art" appear exactly as written here as RenderStyle tokens in
        /// the presets.
        /// </summary>
        protected override List<string> Values => new List<string>
        {
            "Photorealistic","Architectural Visualization","Concept Art","Clay Render",
            "Watercolor","Ink Sketch","Diagrammatic","Cinematic Render",
            "Hyper Realistic","Minimal Visualization","Anime Style",
            "Cyberpunk Render","Sci Fi Concept Art","Studio Render","Unreal Engine Style",
            "Pencil Drawing","Blueprint","Axonometric Diagram"
        };
    }

    public class ColorPaletteComponent : PromptDropdownComponent
    {
        public ColorPaletteComponent()
            : base("Color Palette", "Palette", "Scene color palette and tone.") { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("BFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF");
        protected override Bitmap Icon => DorteTor.Properties.Resources.ColorPaletteComponent;
        /// <summary>
        /// The key is the single word "ColorPalette", even though the display name has a space and
        /// the nickname is "Palette".
        /// </summary>
        protected override string PromptCategory => "ColorPalette";
        protected override List<string> Values => new List<string>
        {
            "Warm Tones","Cool Tones","Monochromatic","Earthy Colors","Neutral Palette",
            "Black And White","Pastel Colors","Vibrant Colors","Muted Colors","High Contrast",
            "Desaturated","Cyberpunk Neon","Sepia Tones","Duotone"
        };
    }

    public class DetailLevelComponent : PromptDropdownComponent
    {
        public DetailLevelComponent()
            : base("Detail Level", "Detail", "Level of geometric and textural detail.") { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("C0000000-0000-0000-0000-000000000000");
        protected override Bitmap Icon => DorteTor.Properties.Resources.DetailLevelComponent;
        protected override string PromptCategory => "DetailLevel";
        /// <summary>
        /// "Ultra Detailed" is the value the Parametric Pavilion preset uses for its DetailLevel
        /// token.
        /// </summary>
        protected override List<string> Values => new List<string>
        {
            "Low Detail","Medium Detail","High Detail","Ultra Detailed","Extreme Detail",
            "Clean Geometry","Sharp Focus","Highly Textured","Micro Details"
        };
    }

    public class PeoplePresenceComponent : PromptDropdownComponent
    {
        public PeoplePresenceComponent()
            : base("People Presence", "People", "Human presence in the scene.") { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("C1111111-2222-3333-4444-555555555555");
        protected override Bitmap Icon => DorteTor.Properties.Resources.PeoplePresenceComponent;
        protected override string PromptCategory => "PeoplePresence";
        /// <summary>
        /// "Few People" and "People Walking" appear exactly as written here as PeoplePresence
        /// tokens in the Biophilic Workspace and Night Urban Scene presets.
        /// </summary>
        protected override List<string> Values => new List<string>
        {
            "No People","Few People","Crowded Space","Silhouettes","Architects Discussing",
            "People Walking","People Sitting","Fashion Editorial","Business Environment",
            "Public Gathering","Children Playing","Athletes"
        };
    }

    public class VegetationComponent : PromptDropdownComponent
    {
        public VegetationComponent()
            : base("Vegetation", "Vegetation", "Landscape and vegetation type.") { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("C2222222-3333-4444-5555-666666666666");
        protected override Bitmap Icon => DorteTor.Properties.Resources.VegetationComponent;
        protected override string PromptCategory => "Vegetation";
        /// <summary>
        /// "No Vegetation" here is a choice under the Vegetation key. It is separate from the
        /// negative preset of the same name, which expands to a list of plant terms.
        /// </summary>
        protected override List<string> Values => new List<string>
        {
            "No Vegetation","Tropical Plants","Palm Trees","Dense Forest","Minimal Landscape",
            "Japanese Garden","Vertical Greenery","Desert Plants","Wild Nature","Grass Field",
            "Autumn Trees","Cherry Blossoms","Succulents","Bamboo Grove"
        };
    }

    /// <summary>
    /// The class name, the display name "Spatial Context" and the key "SpatialContext" all differ,
    /// and its icon resource is InteriorExteriorUrbanComponent. Only the key matches the category
    /// the Night Urban Scene preset uses for its "Urban" token.
    /// </summary>
    public class InteriorExteriorComponent : PromptDropdownComponent
    {
        public InteriorExteriorComponent()
            : base("Spatial Context", "Context", "Interior, Exterior, or Urban spatial context.") { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;
        public override Guid ComponentGuid => new Guid("BCCCCCCC-CCCC-CCCC-CCCC-CCCCCCCCCCCC");
        protected override Bitmap Icon => DorteTor.Properties.Resources.InteriorExteriorUrbanComponent;
        protected override string PromptCategory => "SpatialContext";
        /// <summary>
        /// "Courtyard" is listed here under SpatialContext, while the Mediterranean Courtyard
        /// preset uses the same word as a Subject value. The two category keys keep them apart.
        /// </summary>
        protected override List<string> Values => new List<string>
        {
            "Interior","Urban","Exterior","Semi Exterior","Underground Space",
            "Open Space","Rooftop","Courtyard","Atrium","Mezzanine","Basement"
        };
    }
}
