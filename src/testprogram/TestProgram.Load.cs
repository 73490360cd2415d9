/*
 * Rebuilds the test list from an XML program file: the list is cleared, the program name comes
 * from the root's name attribute, and every TestItem element, in document order, becomes an item
 * of the class its TestType selects. setItem then gives it its saved flags and limits, and it is
 * appended. getItemCount supplies each new item's position, so positions run 0, 1, 2 and so on in
 * file order.
 */
using System;
using System.IO;
using System.Xml;
using testprogram.testitem;

namespace testprogram
{
    public partial class TestProgram
    {
        /// <summary>
        /// loadProgram also uses this to give each item the index it will occupy once appended.
        /// </summary>
        public Int32 getItemCount()
        {
            return m_TestList.Count;
        }

        /// <summary>
        /// The inverse of saveProgram: each TestItem element becomes the item its TestType
        /// names, added at the end as addAfterTestItem adds it.
        /// </summary>
        public void loadProgram(FileStream p_File)
        {
            XmlDocument l_Document = new XmlDocument();
            // Parsing happens before the list is cleared, so a file that is not well-formed XML
            // throws here and leaves the current program as it was.
            l_Document.Load(p_File);
            clearTestList();
            setProgramName(l_Document.DocumentElement.GetAttribute("name"));
            foreach (XmlElement l_XmlElement in l_Document.DocumentElement.GetElementsByTagName("TestItem"))
            {
                // TestType and TestName are required; if either is missing, the indexer returns
                // null and the InnerText access throws, after earlier items have already been
                // added.
                String l_TestType = l_XmlElement["TestType"].InnerText;
                String l_TestName = l_XmlElement["TestName"].InnerText;
                // SubType is optional and defaults to 0; Convert.ToUInt32 throws on text that is
                // not a non-negative integer.
                UInt32 l_SubType = l_XmlElement["SubType"] != null ? Convert.ToUInt32(l_XmlElement["SubType"].InnerText) : 0;
                Int32 position = getItemCount();
                switch (l_TestType)
                {
                    case "ConnectDevice":
                        addAfterTestItem(-1, (ConnectDevice)setItem(new ConnectDevice(l_SubType, position, l_TestName), l_XmlElement));
                        break;
                    case "DeviceInfo":
                        addAfterTestItem(-1, (DeviceInfo)setItem(new DeviceInfo(l_SubType, position, l_TestName), l_XmlElement));
                        break;
                    case "OpenShort":
                    // The three OpenShort names, and the two NoiseTest names below, build the same
                    // class, and the type string itself is not passed on, so only SubType and the
                    // saved fields carry the difference.
                    case "OpenShort_Adv":
                    case "OpenShort_Cell":
                        addAfterTestItem(-1, (OpenShort)setItem(new OpenShort(l_SubType, position, l_TestName), l_XmlElement));
                        break;
                    case "NoiseTest":
                    case "NoiseTest_Adv":
                        addAfterTestItem(-1, (NoiseTest)setItem(new NoiseTest(l_SubType, position, l_TestName), l_XmlElement));
                        break;
                    case "ShortCheck":
                        addAfterTestItem(-1, (ShortCheck)setItem(new ShortCheck(l_SubType, position, l_TestName), l_XmlElement));
                        break;
                    case "ProgFlash":
                        addAfterTestItem(-1, (ProgFlash)setItem(new ProgFlash(l_SubType, position, l_TestName), l_XmlElement));
                        break;
                    case "SetupConfig":
                        addAfterTestItem(-1, (SetupConfig)setItem(new SetupConfig(l_SubType, position, l_TestName), l_XmlElement));
                        break;
                    case "DrawBar":
                        addAfterTestItem(-1, (DrawBar)setItem(new DrawBar(l_SubType, position, l_TestName), l_XmlElement));
                        break;
                    case "SetupPIDVID":
                        addAfterTestItem(-1, (SetupPIDVID)setItem(new SetupPIDVID(l_SubType, position, l_TestName), l_XmlElement));
                        break;
                    case "TouchPanel":
                        addAfterTestItem(-1, (TouchPanel)setItem(new TouchPanel(l_SubType, position, l_TestName), l_XmlElement));
                        break;
                    case "PanelShift":
                        addAfterTestItem(-1, (PanelShift)setItem(new PanelShift(l_SubType, position, l_TestName), l_XmlElement));
                        break;
                    default:
                        // An unknown TestType is not rejected: it loads as a plain TestItem with
                        // the same fields.
                        addAfterTestItem(-1, setItem(new TestItem(l_SubType, position, l_TestName), l_XmlElement));
                        break;
                }
            }
        }

        // Sets the flags, limits and string an item was saved with.
        private TestItem setItem(TestItem p_TestItem, XmlElement p_XmlElement)
        {
            // EnableConsole and EnableLog must be present; Convert.ToBoolean accepts True or False
            // in any letter case and throws on other text.
            p_TestItem.setEnConsole(Convert.ToBoolean(p_XmlElement["EnableConsole"].InnerText));
            p_TestItem.setEnLog(Convert.ToBoolean(p_XmlElement["EnableLog"].InnerText));
            // LowLimit marks the whole limits group: when it is present, HighLimit and StrValue
            // are read too and must exist; when it is absent, none of the three is set here.
            if (p_XmlElement["LowLimit"] != null)
            {
                p_TestItem.setLowLimit(Convert.ToDouble(p_XmlElement["LowLimit"].InnerText));
                p_TestItem.setHighLimit(Convert.ToDouble(p_XmlElement["HighLimit"].InnerText));
                p_TestItem.setStrValue(p_XmlElement["StrValue"].InnerText);
            }
            return p_TestItem;
        }
    }
}
