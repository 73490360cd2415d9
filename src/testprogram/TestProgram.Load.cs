using System;
using System.IO;
using System.Xml;
using testprogram.testitem;

namespace testprogram
{
    public partial class TestProgram
    {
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
            XmlDocument m_Document = new XmlDocument();
            m_Document.Load(p_File);
            clearTestList();
            setProgramName(m_Document.DocumentElement.GetAttribute("name"));
            foreach (XmlElement m_XmlElement in m_Document.DocumentElement.GetElementsByTagName("TestItem"))
            {
                String m_TestType = m_XmlElement["TestType"].InnerText;
                String m_TestName = m_XmlElement["TestName"].InnerText;
                UInt32 m_SubType = m_XmlElement["SubType"] != null ? Convert.ToUInt32(m_XmlElement["SubType"].InnerText) : 0;
                Int32 position = getItemCount();
                switch (m_TestType)
                {
                    case "ConnectDevice":
                        addAfterTestItem(-1, (ConnectDevice)setItem(new ConnectDevice(m_SubType, position, m_TestName), m_XmlElement));
                        break;
                    case "DeviceInfo":
                        addAfterTestItem(-1, (DeviceInfo)setItem(new DeviceInfo(m_SubType, position, m_TestName), m_XmlElement));
                        break;
                    case "OpenShort":
                    case "OpenShort_Adv":
                    case "OpenShort_Cell":
                        addAfterTestItem(-1, (OpenShort)setItem(new OpenShort(m_SubType, position, m_TestName), m_XmlElement));
                        break;
                    case "NoiseTest":
                    case "NoiseTest_Adv":
                        addAfterTestItem(-1, (NoiseTest)setItem(new NoiseTest(m_SubType, position, m_TestName), m_XmlElement));
                        break;
                    case "ShortCheck":
                        addAfterTestItem(-1, (ShortCheck)setItem(new ShortCheck(m_SubType, position, m_TestName), m_XmlElement));
                        break;
                    case "ProgFlash":
                        addAfterTestItem(-1, (ProgFlash)setItem(new ProgFlash(m_SubType, position, m_TestName), m_XmlElement));
                        break;
                    case "SetupConfig":
                        addAfterTestItem(-1, (SetupConfig)setItem(new SetupConfig(m_SubType, position, m_TestName), m_XmlElement));
                        break;
                    case "DrawBar":
                        addAfterTestItem(-1, (DrawBar)setItem(new DrawBar(m_SubType, position, m_TestName), m_XmlElement));
                        break;
                    case "SetupPIDVID":
                        addAfterTestItem(-1, (SetupPIDVID)setItem(new SetupPIDVID(m_SubType, position, m_TestName), m_XmlElement));
                        break;
                    case "TouchPanel":
                        addAfterTestItem(-1, (TouchPanel)setItem(new TouchPanel(m_SubType, position, m_TestName), m_XmlElement));
                        break;
                    case "PanelShift":
                        addAfterTestItem(-1, (PanelShift)setItem(new PanelShift(m_SubType, position, m_TestName), m_XmlElement));
                        break;
                    default:
                        addAfterTestItem(-1, setItem(new TestItem(m_SubType, position, m_TestName), m_XmlElement));
                        break;
                }
            }
        }

        // Sets the flags, limits and string an item was saved with.
        private TestItem setItem(TestItem p_TestItem, XmlElement p_XmlElement)
        {
            p_TestItem.setEnConsole(Convert.ToBoolean(p_XmlElement["EnableConsole"].InnerText));
            p_TestItem.setEnLog(Convert.ToBoolean(p_XmlElement["EnableLog"].InnerText));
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
