namespace EvneBex.SharePoint.SmartQuery
{
    public enum QueryOperator
    {
        BeginsWith,
        Contains,
        Equal,
        /// <summary>
        /// Comparison operators are listed in pairs, inclusive first and then strict.
        /// </summary>
        MoreEqual, //>=,The string is lexicographically greater than or equal to the subpart of the string.
        MoreThan,  //>
        LessEqual, //<=
        LessThan,  //<
        NotEqual,  // 不相等；
        DateRangesOverlap,
        IsNotNull,
        IsNull
    }
}
