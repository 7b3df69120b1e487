/*
 * Display settings read and written by XmlSerializer under a "cdisplayOptions" root; FitWidth
 * stays true when its element is absent.
 */
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Alletor.Crystal.Controls
{
    [XmlRootAttribute("cdisplayOptions")]
    public class CDisplayOptions
    {
        public CDisplayOptions()
        {
        }

        [XmlElement("FitWidth")]
        public bool FitWidth { get; set; } = true;
    }
}
