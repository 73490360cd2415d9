/*
 * Holds a test type and a combined name-and-description string. Both are set once in the
 * constructor and exposed through read-only properties.
 */
namespace BriteFen
{
	public class TestItemListElt
	{
		private string m_TestType;
		private string m_NameAndDescription;

		public TestItemListElt( string p_TestType, string p_NameAndDescription )
		{
			m_TestType			= p_TestType;
			m_NameAndDescription= p_NameAndDescription;
		}

		public string TestType
		{
			get
			{ return m_TestType; }
		}

		public string NameAndDescription
		{
			get
			{ return m_NameAndDescription; }
		}
	}
}
