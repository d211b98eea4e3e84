/*
 * Holds the fixed words of the process grammar as string constants, grouped by region into date,
 * conversion, arithmetic, text, math and list operations. Every value equals its member name
 * except the two parentheses and the comma, and no two values repeat, so a lookup keyed by these
 * strings has no collisions. Because they are const, their values are copied at compile time into
 * every assembly that references them, and changing a value means rebuilding those assemblies.
 */
namespace VelroLor.Grammar.Process.Grammar
{
    public static class TerminalKeyWord
    { 
        #region Date Manipulation
                     
            /// <summary>
            /// Date shift words come in Add/Subtract pairs for seven units, from years down to
            /// milliseconds, so a new unit needs both halves of its pair.
            /// </summary>
            public const string AddYears          = "AddYears";
            public const string SubtractYears     = "SubtractYears";

            public const string AddMonths         = "AddMonths";
            public const string SubtractMonths    = "SubtractMonths";

            public const string AddDays           = "AddDays";
            public const string SubtractDays      = "SubtractDays";

            public const string AddHours          = "AddHours";
            public const string SubtractHours     = "SubtractHours";

            public const string AddMinutes        = "AddMinutes";
            public const string SubtractMinutes   = "SubtractMinutes";

            public const string AddSeconds        = "AddSeconds";
            public const string SubtractSeconds   = "SubtractSeconds";

            public const string AddMilliseconds      = "AddMilliseconds";
            public const string SubtractMilliseconds = "SubtractMilliseconds";

            /// <summary>
            /// Punctuation tokens are stored as single characters, unlike the keywords around them;
            /// with Comma below, they are the only values that differ from their member names.
            /// </summary>
            public const string OpenParentheses  = "(";
            public const string CloseParentheses = ")";
      
            public const string Today               = "Today";
            public const string Now                 = "Now";
            public const string SystemDate          = "SystemDate";            
            
            public const string Month               = "Month";
            public const string Day                 = "Day";
            public const string Year                = "Year";
            public const string NumberOfDaysInYear = "NumberOfDaysInYear";
            public const string NumberOfDaysInMonth = "NumberOfDaysInMonth";
            public const string DayOfWeek           = "DayOfWeek";
        #endregion

        #region Date Calculation        
           
        /// <summary>
        /// Comma sits in the Date Calculation region although it is punctuation; regions only group
        /// the code for reading and do not change any value.
        /// </summary>
        public const string Comma               = ",";
        public const string Encryption          = "Encryption";            
        public const string Encode              = "Encode";                        
        public const string Decode              = "Decode";

        public const string EncodeIdentity      = "EncodeIdentity";                        
        public const string DecodeIdentity      = "DecodeIdentity";    
        /// <summary>
        /// The Between words cover years, months, weeks, days, hours and minutes, so unlike the
        /// Add/Subtract set they have a weeks word but no seconds or milliseconds word.
        /// </summary>
        public const string YearsBetween        = "YearsBetween";                                
        public const string MonthsBetween       = "MonthsBetween";                                
        public const string WeeksBetween        = "WeeksBetween";                                
        public const string DaysBetween         = "DaysBetween";                                
        public const string HoursBetween        = "HoursBetween";                                
        public const string MinutesBetween      = "MinutesBetween";                                
        public const string MinimumOf           = "MinimumOf";                                
        public const string MaximumOf           = "MaximumOf";                                
         
        /// <summary>
        /// Five conversion words start with To; Decimal, Integer and Text also appear further down
        /// as bare words, so for example ToDecimal and Decimal are separate keys.
        /// </summary>
        public const string ToText              = "ToText";            
        public const string ToCurrency          = "ToCurrency";
        public const string ToInteger           = "ToInteger";
        public const string ToDate              = "ToDate";
        public const string ToDecimal           = "ToDecimal";
        #endregion
                       
        #region Arithmetic Functions
            public const string Decimal                = "Decimal";
            public const string Round                  = "Round";
            public const string PowerOf                = "PowerOf";
            public const string ModulusOf              = "ModulusOf";
            public const string AbsoluteValueOf        = "AbsoluteValueOf";
            public const string Ceiling                = "Ceiling";
            public const string Floor                  = "Floor";
            public const string NaturalLog             = "NaturalLog";
            public const string Truncate               = "Truncate";
        #endregion
        
        #region String manipulation functions
            /// <summary>
            /// Length, IndexOf, Contains and similar entries are only strings here, even where they
            /// match familiar .NET member names, and carry no behaviour of their own.
            /// </summary>
            public const string Length                 = "Length";
            public const string ToUppercase            = "ToUppercase";
            public const string ToLowercase            = "ToLowercase";
            public const string SubText                = "SubText";
            public const string IndexOf                = "IndexOf";
            public const string PassesLuhnCheck        = "PassesLuhnCheck";
            public const string Right                  = "Right";
            public const string Left                   = "Left";
            public const string StartsWith             = "StartsWith";
            public const string EndsWith               = "EndsWith";
            public const string Contains               = "Contains";
            public const string GenerateUniqueIdentifier   = "GenerateUniqueIdentifier";
            public const string Trim                   = "Trim";
            public const string Split                  = "Split";
            public const string ConvertToYesNoQuestion = "ConvertToYesNoQuestion";
            public const string Replace                = "Replace";
            public const string Concatenate            = "Concatenate";
            public const string ConvertToUiString      = "ConvertToUiString";
            public const string ConvertToIdentityToken = "ConvertToIdentityToken";
            public const string ConvertToIdString      = "ConvertToIdString";
            public const string Format                 = "Format";
            public const string Convert                = "Convert";
            public const string ToBase64Text           = "ToBase64Text";
                        
        /// <summary>
        /// Integer and Text close the string region as bare type words, separate from the ToInteger
        /// and ToText conversions above.
        /// </summary>
        public const string Integer                = "Integer";
        public const string Text                   = "Text";
        #endregion

        #region Math functions
            /// <summary>
            /// The Math region holds only Random, while rounding and powers sit under Arithmetic
            /// Functions.
            /// </summary>
            public const string Random                 = "Random";
        #endregion

        #region List Extension Methods
            /// <summary>
            /// List words use nameof, so each value is the identifier itself, and renaming a member
            /// changes its value along with it.
            /// </summary>
            public const string Add = nameof(Add);
            public const string Clear = nameof(Clear);
            public const string Merge = nameof(Merge);
            public const string Remove = nameof(Remove);
            public const string AddRange = nameof(AddRange);
            public const string MergeRange = nameof(MergeRange);
            public const string Cast = nameof(Cast);
            public const string Sum = nameof(Sum);
            public const string Exists = nameof(Exists);
            public const string Count = nameof(Count);
            public const string Distinct = nameof(Distinct);
            public const string Copy = nameof(Copy);
            /// <summary>
            /// Copy is a prefix of CopyList, as Add is of AddRange and AddYears, so matching these
            /// words by prefix would not tell them apart.
            /// </summary>
            public const string CopyList = nameof(CopyList);
        #endregion    
    }
}
