using Zentevik.iX.DependencyInjection;


namespace Zentevik.Platform
{
    /// <summary>
    /// Prepares text for CSV export by swapping symbols for plain characters and guarding cells
    /// that a spreadsheet would read as formulas.
    /// </summary>
    public class CsvFormatHelper: IComponentResolvable
    {
        private static readonly char BigAsterisk    = '\u2731'; //\u10033?
        private static readonly char Subscript2     = (char)((int)'\x2082'); //my debugger crashed trying to show these. //\'b2
        private static readonly char Delta1         = '\u2206'; //\u8710?
        private static readonly char Delta2         = '\u0394'; //\u916?
        private static readonly char DegreeSign     = '\u00B0'; //\'b0
        private static readonly char Diaresis       = '\u00E4'; //\'e4
        private static readonly char MicroSign      = '\u00B5'; //\'b5
        private static readonly char SuperScript2   = '\u00B2'; //\'b2
        private static readonly char SuperScript3   = '\u00B3'; //\'b3
        private static readonly char SuperScript5   = '\u2075'; //\u8309?


        private static readonly string EqualsSign   = '\u003D'.ToString(); //compute manually to make obvious the character
        private static readonly string PlusSign     = '\u002B'.ToString(); //compute manually to make obvious the character
        private static readonly string MinusSign    = '\u002D'.ToString(); //compute manually to make obvious the character
        private static readonly string AtSymbol     = '\u0040'.ToString(); //compute manually to make obvious the character
        private static readonly string Apostrophe   = '\u0027'.ToString();

        /// <summary>
        /// str must not be null. Some symbols become ASCII letters or digits, e.g. delta becomes
        /// 'd' and subscript two becomes '2'.
        /// </summary>
        public virtual string RemoveSpecialChars(string str)
        {
            str = str.Replace(BigAsterisk, '*');
            str = str.Replace(Subscript2, '2');
            str = str.Replace(Delta1, 'd');
            str = str.Replace(Delta2, 'd');
            // Each of these four lines replaces a character with the same character, so it has no
            // effect on the text.
            str = str.Replace(DegreeSign, '°');
            str = str.Replace(Diaresis, 'ä');
            str = str.Replace(MicroSign, 'µ');
            str = str.Replace(SuperScript2, '2');
            str = str.Replace(SuperScript3, '3');
            str = str.Replace(SuperScript5, '5');
            //Remove commas to prevent extra columns.
            str = str.Replace(',', ' ');
            return str;
        }

        /// <summary>
        /// str must not be null. Prefixes an apostrophe to text starting with =, +, - or @, e.g.
        /// "-12.5" becomes "'-12.5", so spreadsheets show it as text.
        /// </summary>
        public virtual string EscapeCsvFormulaChars(string str )
        {
            // Prevent Excel to interpret Text leading with a "=" or "+" or "-" or "@" as a formula - so in some PTS tests where pretests display formulas they will render as text as intended.
            // PreviousTitleSegmentCurveSlopeInNegKpa starts with a "-".
            // Maker/Model/Serial numbers start with +.
            if (str.StartsWith(EqualsSign, System.StringComparison.Ordinal) ||
                str.StartsWith(MinusSign, System.StringComparison.Ordinal) ||
                str.StartsWith(PlusSign, System.StringComparison.Ordinal) ||
                str.StartsWith(AtSymbol, System.StringComparison.Ordinal))
            {
                str = str.Insert(0, Apostrophe);
            }

            return str;
        }
    }
}
