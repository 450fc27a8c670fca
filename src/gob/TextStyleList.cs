/*
 * A dictionary of text styles keyed by style name. Add takes the key from the style's Name, so
 * adding a second style with the same name throws, while the indexer setter replaces it and the
 * getter returns null for an unknown name.
 */
using System.Collections;

namespace gob
{
    public class TextStyleList : DictionaryBase
    {
        public TextStyle this[string key]
        {
            get {
                return (TextStyle)Dictionary[key];
            }
            set {
                Dictionary[key] = value;
            }
        }
        public ICollection Keys
        {
            get {
                return Dictionary.Keys;
            }
        }        
        public ICollection Values
        {
            get {
                return Dictionary.Values;
            }
        }
        public void Add(TextStyle itemstyle)
        {
            Dictionary.Add(itemstyle.Name, itemstyle);
        }
    }
}
