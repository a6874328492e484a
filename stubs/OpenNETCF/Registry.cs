// Stand-in for the Smart Device Framework's OpenNETCF.Win32 registry classes,
// which NuGet does not serve: only the members PPCMCheck calls, each handing on
// to Microsoft.Win32's registry (under Mono, a folder of files).
namespace OpenNETCF.Win32
{
	public class Registry
	{
		public static readonly RegistryKey LocalMachine = new RegistryKey(Microsoft.Win32.Registry.LocalMachine);
	}

	public class RegistryKey
	{
		private Microsoft.Win32.RegistryKey m_key;

		internal RegistryKey(Microsoft.Win32.RegistryKey key)
		{
			m_key = key;
		}

		private static RegistryKey Wrap(Microsoft.Win32.RegistryKey key)
		{
			return key == null ? null : new RegistryKey(key);
		}

		public RegistryKey OpenSubKey(string name)
		{
			return Wrap(m_key.OpenSubKey(name));
		}

		public RegistryKey OpenSubKey(string name, bool writable)
		{
			return Wrap(m_key.OpenSubKey(name, writable));
		}

		public RegistryKey CreateSubKey(string subkey)
		{
			return Wrap(m_key.CreateSubKey(subkey));
		}

		public object GetValue(string name)
		{
			return m_key.GetValue(name);
		}

		public void SetValue(string name, object value)
		{
			m_key.SetValue(name, value);
		}

		public void Close()
		{
			m_key.Close();
		}
	}
}
