/*
 * Holds progress values for a task, with Percentage placing Current within the Minimum to Maximum
 * range.
 */
using System;

namespace VelroLor.Framework.Tasks
{
    public class ProgressInfo
    {
        public int Current { get; set; }
        public int Minimum { get; set; }
        public int Maximum { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// E.g. Current 30 with Minimum 0 and Maximum 60 gives 50; when Minimum equals Maximum the
        /// float division yields infinity or NaN instead of throwing.
        /// </summary>
        public float Percentage => Convert.ToSingle(Current - Minimum) / (Maximum - Minimum) * 100;

        internal ProgressInfo()
        { }
    }
}
