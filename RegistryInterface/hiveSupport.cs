/*
 * Forwards save and restore requests for a registry key, given as file name, subkey and root key,
 * to Win32RegOp, turning its integer result into a bool.
 */
namespace RegistryInterface
{
	public class hiveSupport
	{
		private Win32RegOp w32;
        
		public hiveSupport()
		{
			w32		= new Win32RegOp();
		}
        
		public bool loadHiveFromFile(string fileName, string subKey, string rootKey)
		{
            // Only a result of exactly 1 counts as success; any other code gives false.
            if(w32.restoreHive(fileName,subKey,rootKey)==1)
				return true;
			else
				return false;
		}
		
		public bool writeHiveToFile(string fileName, string subKey, string rootKey)
		{
            if(w32.saveHive(fileName,subKey,rootKey)==1)
				return true;
			else
				return false;
		}
	}
}
