namespace velralix
{
    /// <summary>
    /// A named value that fills a dialog text (see fgMenuText.GenerateText).
    /// </summary>
    public class fgTextVariables
    {
        string _name;

        public string Name { get { return _name; } }
        public string Value { get; set; }

        public fgTextVariables(string name, string value)
        {
            _name = name;
            Value = value;
        }
    }
}
