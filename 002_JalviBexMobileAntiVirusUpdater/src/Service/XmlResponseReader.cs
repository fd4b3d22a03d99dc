using System.Xml;

namespace JalviBex.Mobile.AntiVirus.Updater.Service {
    /// <summary>
    /// Reads the update server's XML reply.
    /// </summary>
    public class XmlResponseReader {
        private readonly XmlDocument document = new XmlDocument();

        /// <summary>
        /// Loads the reply text; text that is not well-formed XML throws.
        /// </summary>
        public void Load(string response) {
            document.LoadXml(response);
        }

        /// <summary>
        /// The text of every element the path (relative to the document, e.g.
        /// "avupdate/product/software/version") selects, in document order; none gives an empty array.
        /// </summary>
        public string[] SelectValues(string path) {
            XmlNodeList nodes = document.SelectNodes(path);
            string[] values = new string[nodes.Count];
            for (int i = 0; i < nodes.Count; i++) {
                values[i] = nodes[i].InnerText;
            }
            return values;
        }
    }
}
