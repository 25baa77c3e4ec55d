namespace brariZa
{
    /// <summary>
    /// A list of options, each shown by an mcOptionsListItem.
    /// </summary>
    public class mcOptionsListView : mcListPanel
    {
        public enum OptionTypes
        {
            StringEditor,
            Boolean,
            MultiString
        }

        /// <summary>
        /// One option, or a group header when IsGroup is set. Value is a string for StringEditor,
        /// a bool for Boolean and a string[] for MultiString, whose shown entry is SelectedValue.
        /// </summary>
        public class OptionItem
        {
            private string text = string.Empty;
            private string group = string.Empty;
            private string description = string.Empty;
            private bool isGroup;
            private OptionTypes optionType;
            private object value;
            private int selectedValue;

            public string Text { get { return text; } set { text = value; } }
            public string Group { get { return group; } set { group = value; } }
            public string Description { get { return description; } set { description = value; } }
            public bool IsGroup { get { return isGroup; } set { isGroup = value; } }
            public OptionTypes OptionType { get { return optionType; } set { optionType = value; } }
            public object Value { get { return this.value; } set { this.value = value; } }
            public int SelectedValue { get { return selectedValue; } set { selectedValue = value; } }
        }
    }
}
