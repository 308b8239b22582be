/*
 * Lists, as string constants, the parameter keys the generation workflows look up, so callers
 * share one spelling of each key. Almost every value is lowercase snake_case, and every value is
 * distinct. Because C# inlines const strings into the code that uses them, changing a value
 * updates other assemblies only after they are rebuilt. Several identifiers are shortened forms of
 * their values, so the value, not the identifier, is the text to match.
 */
namespace DorteTor
{
    /// <summary>Parameter keys understood by the generation workflows.</summary>
    public static class WorkflowParamKeys
    {
        public const string PositivePrompt       = "positive_prompt";
        public const string NegativePrompt       = "negative_prompt";
        public const string Checkpoint           = "checkpoint";
        public const string CheckpointRefiner    = "checkpoint_refiner";
        public const string UnetModel            = "unet_model";
        public const string VaeModel             = "vae_model";
        public const string ClipModel            = "clip_model";
        /// <summary>
        /// Second instances of a setting reuse the first key with a "_2" suffix, as with
        /// clip_model_2 and input_image_2.
        /// </summary>
        public const string ClipModel2           = "clip_model_2";
        public const string ModelPatch           = "model_patch";
        public const string Lora                 = "lora";
        public const string LoraStrength         = "lora_strength";
        public const string LoraStrengthClip     = "lora_strength_clip";
        public const string LoraRefiner          = "lora_refiner";
        public const string LoraRefinerStrength  = "lora_refiner_strength";
        public const string InputImage           = "input_image";
        public const string InputImage2          = "input_image_2";
        public const string OutputPath           = "output_path";
        public const string Width                = "width";
        public const string Height               = "height";
        public const string Seed                 = "seed";
        public const string Steps                = "steps";
        public const string CfgScale             = "cfg_scale";
        public const string Sampler              = "sampler";
        public const string Scheduler            = "scheduler";
        public const string Denoise              = "denoise";
        public const string RefinerStartStep     = "refiner_start_step";
        public const string ControlNetModel      = "controlnet_model";
        /// <summary>
        /// The shortened identifiers ControlNetPre and ControlNetEndPct carry the full words
        /// "preprocessor" and "percent" in their values.
        /// </summary>
        public const string ControlNetPre        = "controlnet_preprocessor";
        public const string ControlNetStrength   = "controlnet_strength";
        public const string ControlNetEndPct     = "controlnet_end_percent";
        /// <summary>
        /// This second ControlNet group mirrors the first group key for key, each with a "_2"
        /// suffix. A third group would follow the same pattern.
        /// </summary>
        public const string ControlNetModel2     = "controlnet_model_2";
        public const string ControlNetPre2       = "controlnet_preprocessor_2";
        public const string ControlNetStrength2  = "controlnet_strength_2";
        public const string ControlNetEndPct2    = "controlnet_end_percent_2";
        public const string ControlNetUnionType  = "controlnet_union_type";
        public const string ControlNetUnionType2 = "controlnet_union_type_2";
        /// <summary>
        /// These two values begin with an uppercase letter, unlike every other key. Their text must
        /// be kept exactly as written. The identifier IPAdapterRefImage also shares no words with
        /// its value "Reference_image".
        /// </summary>
        public const string IPAdapterPreset      = "IP_adapter_preset";
        public const string IPAdapterRefImage    = "Reference_image";
        public const string UpscaleModel         = "upscale_model";
        public const string SeedVR2DitModel      = "seedvr2_dit_model";
        public const string SeedVR2VaeModel      = "seedvr2_vae_model";
        public const string SeedVR2Resolution    = "seedvr2_resolution";
        public const string SeedVR2MaxResolution = "seedvr2_max_resolution";
        public const string FluxGuidance         = "flux_guidance";
        /// <summary>
        /// This key uses "4steps", while WanEnable4StepLora below uses "4step". The two are
        /// separate keys, so each must be copied exactly.
        /// </summary>
        public const string Enable4StepsLora     = "enable_4steps_lora";
        public const string ResizeLongerSide     = "resize_longer_side";
        public const string ChunkSize            = "chunk_size";
        public const string McResolution         = "mc_resolution";
        public const string ForegroundRatio      = "foreground_ratio";
        public const string RembgModel           = "rembg_model";
        public const string RembgDevice          = "rembg_device";
        public const string NumChunks            = "num_chunks";
        public const string OctreeResolution     = "octree_resolution";
        public const string LatentResolution     = "latent_resolution";
        public const string MeshAlgorithm        = "mesh_algorithm";
        public const string MeshThreshold        = "mesh_threshold";
        public const string Length               = "length";
        /// <summary>
        /// Fps ("fps") and FrameRate ("frame_rate") are two distinct keys, not aliases, so setting
        /// one does not set the other.
        /// </summary>
        public const string Fps                  = "fps";
        public const string FrameRate            = "frame_rate";
        public const string TextEncoder          = "text_encoder";
        /// <summary>
        /// The identifier AudioVae omits the "_model" suffix that its value carries.
        /// </summary>
        public const string AudioVae             = "audio_vae_model";
        public const string WanSamplingShift     = "wan_sampling_shift";
        public const string WanEnable4StepLora   = "wan_enable_4step_lora";
        public const string WanUnetLowNoise      = "wan_unet_low_noise";
        public const string WanUnetHighNoise     = "wan_unet_high_noise";
        public const string WanSplitStep         = "wan_split_step";
        /// <summary>
        /// WanDuration is a key of its own, separate from Length above.
        /// </summary>
        public const string WanDuration          = "wan_duration";
        public const string LtxImgStrength       = "ltx_img_strength";
        public const string LtxImgCompression    = "ltx_img_compression";
        public const string LtxMaxShift          = "ltx_max_shift";
        public const string LtxBaseShift         = "ltx_base_shift";
        /// <summary>
        /// This key is distinct from ResizeLongerSide ("resize_longer_side"). It uses "edge" rather
        /// than "side" and has the "ltx_" prefix.
        /// </summary>
        public const string LtxResizeLongerEdge  = "ltx_resize_longer_edge";
        public const string TripoSRModel         = "triposr_model";
    }
}
