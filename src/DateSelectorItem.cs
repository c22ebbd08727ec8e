namespace UserCenter
{
    public class DateSelectorItem
    {
        public DateSelectorItem(int n, string d)
        {
            num = n;
            displayText = d;
        }
        public int num { get; set; }
        public string displayText { get; set; }
    }
}
