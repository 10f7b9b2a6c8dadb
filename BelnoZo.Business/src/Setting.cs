namespace BelnoZo.Business
{
    /// <summary>
    /// A named client setting with its value as text.
    /// </summary>
    public class Setting
    {
        public Setting(string pName, string pValue)
        {
            Name = pName;
            Value = pValue;
        }

        public string Name { get; }
        public string Value { get; }
    }
}
