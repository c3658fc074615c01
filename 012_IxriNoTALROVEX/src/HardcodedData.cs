using System.Collections.Generic;

namespace IxriNo.TALROVEX
{
    /// <summary>
    /// Hardcoded data from the engine that is asset files are loaded without the asset path
    /// </summary>
    public static class HardcodedData
    {
        /// <summary>
        /// Textures loaded without the '.tga' extensions that are baked into the engine
        /// </summary>
        public static IReadOnlyList<string> EngineTextures { get; } = new[]
        {
            "star",
            "lightningbolt",
            "lightningsource",
            "cloudlayer",
            "moonhalo",
            "fullmoon",
            "sunhalo",
            "sun",
            "partmoon",
            "fullearth",
            "partearth",
            "weatherparticles",
            "ren_shock",
            "ren_repair",
            "ren_spawn",
            "ren_death",
            "multprojectorgradient",
            "addprojectorgradient",
            "shadowblob",
            "stealth_effect",
            "underground_effect",
        };

        /// <summary>
        /// Hard coded interface model files
        /// </summary>
        public static IReadOnlyList<string> InterfaceModels { get; } = new[]
        {
            "if_back01.talrovex",
            "if_lvl80load.talrovex",
            "if_helpload.talrovex",
            "if_renlogo.talrovex",
            "if_titletrans.talrovex",
            "if_evagizmo.talrovex",
            "hud_gdiwinban.talrovex",
            "hud_nodwinban.talrovex",
        };

        /// <summary>
        /// Hard coded interface textures
        /// </summary>
        public static IReadOnlyList<string> InterfaceTextures { get; } = new[]
        {
            "font6x8",
            "font8x8",
            "font12x16",
            "if_lrgstar",
            "gamespylogo",
            "hud_c&c_n_airstrip",
            "hud_c&c_n_handof",
            "hud_c&c_n_power",
            "hud_c&c_n_refinery",
            "hud_c&c_oblisk",
            "hud_c&c_g_warfact",
            "hud_c&c_g_barracks",
            "hud_c&c_g_power",
            "hud_c&c_g_refinery",
            "hud_c&c_g_guardtow",
            "hud_c&c_n_harvister",
            "hud_c&c_g_harvister",
            "hud_c&c_nodlogo",
            "hud_c&c_gdilogo",
            "if_nodhits128",
            "if_buildingskill",
            "if_killvehicles",
            "if_runovers",
            "if_vehicleskill",
            "if_vehicletime",
            "if_nodkills",
            "if_percentage",
            "if_ammo",
            "if_casualties",
            "if_powerups",
            "if_weapons",
            "if_gametime",
            "mapicons",
            "hud_6x4_messages",
            "cursor_rotate",
            "cursor_pan_up",
            "cursor_busy",
            "cursor_action",
            "cursor_text",
            "cursor_arrow",
            "hud_c&c_healthbar",
            "if_circle02",
            "hud_cnc_button",
            "if_menuparts9",
            "map_edges",
            "hud_main",
            "hud_6x4_icon_default",
            "hud_passseat",
            "hud_gunseat",
            "hud_driverseat",
            "hud_chatpbox",
            "hd_reticle_hit",
            "hd_reticle",
            "hd_reticle_hitmark",
            "hud_obje_arrow",
            "hud_tibrvoltr",
            "hud_star",
            "hud_armor2",
            "hud_armor1",
            "hud_armor3",
            "hud_health2",
            "hud_health3",
            "hud_health1",
            "hud_armedal",
            "hud_hemedal",
            "hud_keycard_yellow",
            "hud_keycard_red",
            "hud_keycard_green",
            "p_eva2",
            "p_eva1",
            "hud_cd_rom",
        };
    }
}
