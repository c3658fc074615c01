using System;
using System.Globalization;

namespace IxriNo.Launcher.Configuration
{
    /// <summary>
    /// ViewModel for language options presented in the user interface.
    /// </summary>
    public class LanguageViewModel
    {
        /// <summary>
        /// Gets the underlying culture information.
        /// </summary>
        internal CultureInfo Culture { get; }

        /// <summary>
        /// The culture's native (self-language) name, for display.
        /// </summary>
        public string NativeName
        {
            get { return Culture.NativeName; }
        }

        /// <summary>
        /// Initialise a new instance of the LanguageViewModel.
        /// </summary>
        public LanguageViewModel(CultureInfo culture)
        {
            // Culture must be non-null because NativeName and the settings code read it directly.
            Culture = culture ?? throw new ArgumentNullException("culture");
        }

        /// <summary>
        /// Factory function for creating a language view model from a culture name. The factory can return null
        /// if the requested culture does not exist or is invalid for the current system.
        /// </summary>
        public static LanguageViewModel Create(string cultureName)
        {
            try
            {
                // GetCultureInfo throws for a null name and for unknown names.
                return new LanguageViewModel(CultureInfo.GetCultureInfo(cultureName));
            }
            catch
            {
                // CultureInfo.GetCultureInfo can (although unlikely) throw if given an invalid culture
                return null;
            }
        }
    }
}
