using System.ComponentModel;

namespace Dornenor.AssetManager.Bindings.Design
{
    /// <summary>
    /// Just extends the regular Description Attribute by automatically
    /// attaching a wiki link.
    /// </summary>
    public class DescriptionWithWikiAttribute : DescriptionAttribute
    {
    
        /// <summary>
        /// Appends a line with the link, which the rich-text grid turns into a clickable link.
        /// </summary>
        public DescriptionWithWikiAttribute(string description, string wikiUrl) : base($"{description}\nMore Details: {wikiUrl}") { }
        
        public DescriptionWithWikiAttribute(string description) : base($"{description}\nMore Details: Not Avaliable Yet.") { }
    }
}
