/*
 * Holds five private configuration fields; the empty constructor sets none, so they keep their
 * defaults of null strings and false flags.
 */
namespace DeviceInstaller
{
	public class GlobalConfigParms
	{
		//Private members
		private string  m_pibCode;
		private string m_extraTitle;
		private string m_logoFile;
		private bool m_ignoreUnknowns;
		private bool m_ignoreLegacy;
		
		public GlobalConfigParms()
		{
		}
	}
}
