namespace UserCenter
{
    public class DateSelectorItem
    {
        public DateSelectorItem(int num, string displayText)
        {
            this.num = num;
            this.displayText = displayText;
        }
        public int num { get; set; }
        public string displayText { get; set; }
    }
}
