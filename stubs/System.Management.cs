// A stand-in for Windows' WMI (System.Management), which Linux does not have. It holds only what
// DemandData calls, serves only the scope root\CIMV2 and evaluates "SELECT * FROM <class>" with an
// optional "WHERE <property> = <value>" and more conditions joined by "AND". Its instances are read
// from this machine each time Get() runs: CIM_OperatingSystem's SerialNumber is /etc/machine-id,
// and Win32_LogicalDisk is the root filesystem standing in for the fixed drive C:, its
// VolumeSerialNumber the first 32-bit word of the filesystem id of "/" (as `stat -f -c %i /` shows).
namespace System.Management
{
	public class ManagementObjectSearcher
	{
		private const string QueryPattern = "^\\s*SELECT\\s+\\*\\s+FROM\\s+(?<class>\\w+)(\\s+WHERE\\s+(?<name>\\w+)\\s*=\\s*('(?<value>[^']*)'|(?<value>-?[0-9]+))(\\s+AND\\s+(?<name>\\w+)\\s*=\\s*('(?<value>[^']*)'|(?<value>-?[0-9]+)))*)?\\s*$";

		private string scope;

		private string queryString;

		public ManagementObjectSearcher(string scope, string queryString)
		{
			this.scope = scope;
			this.queryString = queryString;
		}

		public ManagementObjectSearcher(string queryString) : this("root\\CIMV2", queryString)
		{
		}

		public System.Collections.Generic.List<ManagementObject> Get()
		{
			System.Text.RegularExpressions.Match query = System.Text.RegularExpressions.Regex.Match(this.queryString, QueryPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			if (!query.Success)
			{
				throw new System.ArgumentException("Invalid query: " + this.queryString);
			}
			System.Collections.Generic.List<ManagementObject> result = new System.Collections.Generic.List<ManagementObject>();
			if (string.Equals(this.scope, "root\\CIMV2", System.StringComparison.OrdinalIgnoreCase))
			{
				System.Text.RegularExpressions.CaptureCollection names = query.Groups["name"].Captures;
				System.Text.RegularExpressions.CaptureCollection values = query.Groups["value"].Captures;
				foreach (ManagementObject instance in ReadInstances(query.Groups["class"].Value))
				{
					bool selected = true;
					for (int i = 0; i < names.Count; i++)
					{
						object value;
						selected = selected && instance.Properties.TryGetValue(names[i].Value, out value) && string.Equals(value.ToString(), values[i].Value, System.StringComparison.OrdinalIgnoreCase);
					}
					if (selected)
					{
						result.Add(instance);
					}
				}
			}
			return result;
		}

		private static System.Collections.Generic.List<ManagementObject> ReadInstances(string className)
		{
			System.Collections.Generic.List<ManagementObject> instances = new System.Collections.Generic.List<ManagementObject>();
			if (string.Equals(className, "CIM_OperatingSystem", System.StringComparison.OrdinalIgnoreCase))
			{
				ManagementObject system = new ManagementObject();
				system.Properties["SerialNumber"] = System.IO.File.ReadAllText("/etc/machine-id").Trim();
				instances.Add(system);
			}
			else
			{
				if (string.Equals(className, "Win32_LogicalDisk", System.StringComparison.OrdinalIgnoreCase))
				{
					// On 64-bit Linux struct statfs is 120 bytes, with f_fsid at byte offset 56.
					byte[] buffer = new byte[120];
					if (StatFs("/", buffer) != 0)
					{
						throw new System.ComponentModel.Win32Exception();
					}
					ManagementObject disk = new ManagementObject();
					disk.Properties["Name"] = "C:";
					disk.Properties["DriveType"] = 3u;
					disk.Properties["VolumeSerialNumber"] = System.BitConverter.ToUInt32(buffer, 56).ToString("X8");
					instances.Add(disk);
				}
			}
			return instances;
		}

		[System.Runtime.InteropServices.DllImport("libc", EntryPoint = "statfs", SetLastError = true)]
		private static extern int StatFs(string path, [System.Runtime.InteropServices.Out] byte[] buffer);
	}

	public class ManagementObject
	{
		internal System.Collections.Generic.Dictionary<string, object> Properties = new System.Collections.Generic.Dictionary<string, object>(System.StringComparer.OrdinalIgnoreCase);

		public object this[string propertyName]
		{
			get
			{
				return this.Properties[propertyName];
			}
		}
	}
}
