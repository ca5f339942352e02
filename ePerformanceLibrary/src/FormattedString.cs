namespace ePerformance.Library
{
    /// <summary>
    /// Sizes for display.
    /// </summary>
    public class FormattedString
    {
        /// <summary>
        /// The size in the given unit with two decimals and the unit's name, e.g. 1536 in KB gives
        /// "1.50 KB". BestFit takes the largest unit in which the value is at least 1.
        /// </summary>
        public static string SizeString(double bytes, SizeEnum unit)
        {
            if (unit == SizeEnum.BestFit)
            {
                unit = SizeEnum.Bytes;
                while (unit < SizeEnum.TB && System.Math.Abs(bytes) / System.Math.Pow(1024, (int)unit + 1) >= 1)
                    unit++;
            }
            return string.Format("{0:F2} {1}", bytes / System.Math.Pow(1024, (int)unit), unit);
        }
    }
}
