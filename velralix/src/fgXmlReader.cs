using System;
using Microsoft.Xna.Framework;
using System.Xml;

namespace velralix
{
    /// <summary>
    /// Forward-only reader. Since the reader never goes back, fields must be read in the order they
    /// appear in the file.
    /// </summary>
    public class fgXmlReader
    {
        private XmlTextReader _xml;

        public fgXmlReader(string filename)
        {
            _xml = new XmlTextReader(filename);
        }

        public fgXmlReader()
        {
        }

        /// <summary>
        /// Releases the file or fragment being read.
        /// </summary>
        public void Close()
        {
            _xml.Close();
        }

        /// <summary>
        /// The string is parsed as element content, so it may hold several top-level elements.
        /// </summary>
        public void LoadFragment(string fragment)
        {
            XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.Default);	
            _xml = new XmlTextReader(fragment, XmlNodeType.Element, context);
        }

        // returns true on success
        public bool GoTo(string name)
        {
            bool searching = true;
            do
            {
                // rechercher mot cle
                if (_xml.NodeType == XmlNodeType.Element && _xml.Name == name)
                {
                    _xml.Read(); // we reached the value of what we searched : we must read next element to avoid a non desired loop
                    searching = false;
                }

                // sinon lire suivant
                if (searching)
                {
                    bool read_ok = _xml.Read();
                    if (!read_ok)
                        return false; // end of file without content found
                    if (_xml.NodeType == XmlNodeType.EndElement) // if we reach the element end before finding the name : we have reached the end of an element without finding the content
                        return false;
                }
            } while (searching);

            return true;
        }

        /// <summary>
        /// Only the matching end tag stops the scan. Other end tags are passed over, and false
        /// means the input ran out.
        /// </summary>
        public bool GoToEnd(string name)
        {
            bool searching = true;
            do
            {
                // rechercher mot cle
                if(_xml.NodeType == XmlNodeType.EndElement && _xml.Name == name)
                    searching = false;

                // sinon lire suivant
                if (searching)
                {
                    bool read_ok = _xml.Read();
                    if (!read_ok)
                        return false; // end of file without content found
                }
            } while (searching);

            return true; // xml read pointing at node end
        }

        public bool GoToText(string name)
        {
            if (!GoTo(name))
                return false;

            // May move past the element found if it has no text of its own.
            while (_xml.NodeType != XmlNodeType.Text)
            {
                if(!_xml.Read())
                    return false;
            };
            return true;
        }

        /// <summary>
        /// A missing tag gives 0. Text that is not an integer makes Convert throw.
        /// </summary>
        public int ReadInt(string name)
        {
            if (!GoTo(name))
                return 0;
            int tmp = Convert.ToInt32(_xml.Value);
            _xml.Read();
            return tmp;
        }

        public float ReadFloat(string name)
        {
            if (!GoTo(name))
                return 0.0f;
            float tmp = Convert.ToSingle(_xml.Value, System.Globalization.CultureInfo.InvariantCulture);
            _xml.Read();
            return tmp;
        }

        public Vector2 ReadVector2(string name)
        {
            // "pos" reads "posx" then "posy", so x must come before y in the file.
            float x = ReadFloat(name + "x");
            float y = ReadFloat(name + "y");
            return new Vector2(x, y);
        }

        public string ReadString(string name)
        {
            if (!GoTo(name))
                return "";
            string tmp = _xml.Value;
            _xml.Read();
            return tmp;
        }

        public Guid ReadGuid(string name)
        {
            string guid_string = ReadString(name);
            // Missing or empty text gives Guid.Empty. Malformed text makes the Guid constructor
            // throw.
            if (guid_string != "")
                return new Guid(guid_string);
            return Guid.Empty;
        }
    }
}
