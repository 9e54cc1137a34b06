namespace RentaLia.BI
{
    // Defines an importance level for the sent metrics
    public enum MetricsPriority
    {
        /// <summary>
        /// Values follow declaration order, Low 0 to High 2; reordering changes them.
        /// </summary>
        Low,
        Normal,
        High,
    }
}
