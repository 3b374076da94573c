namespace com.dormetro.windows.StringConversionKit
{
    using System;

    /// <summary>
    /// ICLanguageFormatConversion: between tessdata language names and ISO 639-1 / culture names.
    /// </summary>
    public class ICLanguageFormatConversion
    {
        /// <summary>
        /// The format to convert to.
        /// </summary>
        public enum LanguageFormatType
        {
            /// <summary>
            /// From a tessdata name (ISO 639-2, as "eng") to the voice culture ("en"; "zh-TW" / "zh-CN" for Chinese).
            /// </summary>
            ISO639_2,

            /// <summary>
            /// From an ISO 639-1 name ("en") to the tessdata name ("eng"); "zh" gives traditional Chinese.
            /// </summary>
            Tesseract
        }

        /// <summary>
        /// tessdata name, ISO 639-1 name, culture name of each language the program offers.
        /// </summary>
        private static readonly string[,] _languages =
        {
            { "eng", "en", "en" },
            { "fra", "fr", "fr" },
            { "deu", "de", "de" },
            { "spa", "es", "es" },
            { "ita", "it", "it" },
            { "nld", "nl", "nl" },
            { "chi_tra", "zh", "zh-TW" },
            { "chi_sim", "zh", "zh-CN" },
            { "jpn", "ja", "ja" },
            { "kor", "ko", "ko" },
            { "heb", "he", "he" }
        };

        /// <summary>
        /// Converts the language name; an unknown name gives an empty string.
        /// </summary>
        /// <param name="language">The language name.</param>
        /// <param name="type">The format to convert to.</param>
        /// <param name="result">The converted name.</param>
        public static void LanguageFormat(string language, LanguageFormatType type, out string result)
        {
            result = string.Empty;
            // Column 0 holds tessdata names, column 1 ISO 639-1 names and column 2 culture names.
            // ISO639_2 reads column 0 and returns column 2; Tesseract reads column 1 and returns
            // column 0.
            int from = type == LanguageFormatType.ISO639_2 ? 0 : 1;
            int to = type == LanguageFormatType.ISO639_2 ? 2 : 0;
            for (int i = 0; i < _languages.GetLength(0); i++)
            {
                // Case is ignored, so "ENG" matches "eng". The first matching row wins, so "zh"
                // always gives "chi_tra". A null or unlisted language matches no row and leaves
                // result empty.
                if (string.Equals(_languages[i, from], language, StringComparison.OrdinalIgnoreCase))
                {
                    result = _languages[i, to];
                    return;
                }
            }
        }
    }
}
