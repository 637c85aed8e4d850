using System.Diagnostics.CodeAnalysis;

namespace S1APITemplate.Utils;

/// <summary>
/// Centralized constants for the mod.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Mod metadata
    /// </summary>
    public const string ModName = "madman";
    /// <summary>
    /// Consts are copied into calling code at compile time, so code that reads them must be rebuilt
    /// to see a change.
    /// </summary>
    public const string ModVersion = "1.0.0";
    public const string ModAuthor = "Jordan Sample";
    public const string ModDescription = "Be careful, cops can still arrest a god for the many horrible things he done-did. uwu";

    /// <summary>
    /// Game information
    /// </summary>
    public static class Game
    {
        /// <summary>
        /// ModName and PreferencesCategory hold equal strings but are separate constants; changing
        /// one does not change the other.
        /// </summary>
        public const string Studio = "TVGS";
        public const string Name = "Schedule I";
    }

    /// <summary>
    /// Default configuration values for mod settings.
    /// </summary>
    public static class Defaults
    {
        // Debug
        public const bool DebugLogsEnabled = false;
    }

    /// <summary>
    /// Constraint values for validation.
    /// </summary>
    public static class Constraints
    {
        /// <summary>
        /// Bounds used for validation, from 0 to 100.
        /// </summary>
        public const float MinConstraint = 0f;
        public const float MaxConstraint = 100f;
    }

    /// <summary>
    /// MelonPreferences category for mod settings.
    /// </summary>
    public const string PreferencesCategory = "madman";
}
