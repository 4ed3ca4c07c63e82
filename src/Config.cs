using UnityEngine;

public class Config
{
    public static readonly int DemoAnswerLimit = 5;
    public static readonly string DemoPostfixToLogs = "demo";
    public static readonly string Email = "author@mail.example";
    public static readonly string ForumUrl = "http://forum.example/rpg-module/";
    public static readonly string RpgModuleFullUrl = "https://play.google.com/store/apps/details?id=com.example.rpgModuleFull";
    public static readonly string RpgModuleDemoUrl = "https://play.google.com/store/apps/details?id=com.example.rpgModule";
    public static string DiscordChannel = "https://discord.gg/EXAMPLE";
    public class Colors
    {
        /// <summary>
        /// The quotes are part of these values, while the other entries are bare hex codes. Keep
        /// each format as it is.
        /// </summary>
        public static readonly string NotAvailable = "\"grey\"";
        internal static readonly string Seen = "#515151";
        internal static readonly string Normal = "#323232FF";
        internal static readonly string AlmostInvisible = "#bbbbbb";
        internal static readonly string Permanent = "\"magenta\"";
        internal static readonly string ZeroIsDeath = "\"green\"";
        internal static readonly string AnswerReqHas = "\"green\"";
        internal static readonly string NegativeEffect = "\"red\"";
        internal static readonly string PositiveEffect = "\"green\"";
    }

    /// <summary>
    /// Zero maps to Normal, above zero to PositiveEffect and below zero to NegativeEffect. For
    /// example, 3 gives green and -1 gives red.
    /// </summary>
    internal static string GetPositiveNegativeNeutralColors(int value)
    {
        if (0 == value)
        {
            return Colors.Normal;
        }
        else if (value >= 0)
        {
            return Colors.PositiveEffect;
        }
        else
        {
            return Colors.NegativeEffect;
        }
    }
}
