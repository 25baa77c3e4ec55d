namespace brariZa.SmoothListBox
{
    /// <summary>
    /// A list item that mcListPanel tells of its selection and of its place in the list.
    /// </summary>
    public interface IExtendedListItem
    {
        void SelectedChanged(bool isSelected);

        void PositionChanged(int index);
    }
}
