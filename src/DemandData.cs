/*
 * Builds and reads back a request for an activation key: organization name, contact person, phone,
 * e-mail and a computer code, plus the machine details that code comes from. ReadSystemInfo fills
 * the machine name and two serial numbers through WMI, and CalcHash turns them into the code kept
 * in Hash, so it must run after ReadSystemInfo. Validate checks the user fields and records the
 * first bad one in BadField. ToString and ToShortString write the fields between two Delimiter
 * lines, which Parse finds again to read the values back.
 */
namespace MiviZa.Bavaria.BavariaKeyGen
{
	public struct DemandData
	{
		public string Name;

		public string Person;

		public string Phone;

		public string EMail;

		public string Hash;

		public string LogicalDiskSerialNumber;

		public string OSSerialNumber;

		public string MachineName;

		public const string Delimiter = "********************************************************************************";

		/// <summary>
		/// These characters are rejected in Name and Person, and Validate shows the whole set in
		/// its message.
		/// </summary>
		public const string BadChars = "`~!@#$%^&*()+|[]{}<>\\?/,:;=№";

		/// <summary>
		/// Only a failing Validate sets this, and a passing one leaves any earlier value in place.
		/// </summary>
		public string BadField;

		/// <summary>
		/// The machine fields are left as they are.
		/// </summary>
		public void Fill(string name, string person, string phone, string email, string hash)
		{
			this.Name = name;
			this.Person = person;
			this.Phone = phone;
			this.EMail = email;
			this.Hash = hash;
		}

		/// <summary>
		/// Returns null when every check passes; otherwise it returns the message for the first
		/// failure, checked in the order Name, Person, EMail, Hash. Phone is never checked.
		/// </summary>
		public string Validate()
		{
			string result;
			if (string.IsNullOrEmpty(this.Name))
			{
				this.BadField = "Name";
				result = "Не заполнено поле 'Название организации'";
			}
			else
			{
				if (this.Name.IndexOfAny(BadChars.ToCharArray()) >= 0)
				{
					this.BadField = "Name";
					result = "Недопустимые символы в поле 'Название организации'" + System.Environment.NewLine + BadChars;
				}
				else
				{
					if (string.IsNullOrEmpty(this.Person))
					{
						this.BadField = "Person";
						result = "Не заполнено поле 'Представитель организации'";
					}
					else
					{
						if (this.Person.IndexOfAny(BadChars.ToCharArray()) >= 0)
						{
							this.BadField = "Person";
							result = "Недопустимые символы в поле 'Представитель организации'" + System.Environment.NewLine + BadChars;
						}
						else
						{
							if (string.IsNullOrEmpty(this.EMail))
							{
								this.BadField = "EMail";
								result = "Не заполнено поле 'Адрес электронной почты'";
							}
							else
							{
								if (!System.Text.RegularExpressions.Regex.Match(this.EMail, "([a-zA-Z0-9_\\-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([a-zA-Z0-9\\-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})").Success)
								{
									this.BadField = "EMail";
									result = "Не корректый 'Адрес электронной почты'";
								}
								else
								{
									if (string.IsNullOrEmpty(this.Hash))
									{
										this.BadField = "Hash";
										result = "Не заполнено поле 'Код компьютера'";
									}
									else
									{
										result = null;
									}
								}
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The heading lines sit before the first Delimiter, and Parse ignores text outside the
		/// delimiters, so both this output and ToShortString can be parsed.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			text.AppendLine("Заявка на получение ключа активации АРМ \"База аварийности\"");
			text.AppendLine();
			text.AppendLine("Прошу открыть доступ к серверу СО ЕЭС \"База аварийности\"");
			text.AppendLine();
			text.AppendLine(Delimiter);
			text.AppendLine();
			text.Append("Название организации: ");
			text.AppendLine(this.Name);
			text.AppendLine();
			text.Append("Представитель организации: ");
			text.AppendLine(this.Person);
			text.AppendLine();
			text.Append("Контактный телефон: ");
			text.AppendLine(this.Phone);
			text.AppendLine();
			text.Append("Адрес электронной почты: ");
			text.AppendLine(this.EMail);
			text.AppendLine();
			text.Append("Код компьютера: ");
			text.AppendLine(this.Hash);
			text.AppendLine();
			text.AppendLine(Delimiter);
			return text.ToString();
		}

		public string ToShortString()
		{
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			text.AppendLine();
			text.AppendLine(Delimiter);
			text.AppendLine();
			text.Append("Название организации: ");
			text.AppendLine(this.Name);
			text.AppendLine();
			text.Append("Представитель организации: ");
			text.AppendLine(this.Person);
			text.AppendLine();
			text.Append("Контактный телефон: ");
			text.AppendLine(this.Phone);
			text.AppendLine();
			text.Append("Адрес электронной почты: ");
			text.AppendLine(this.EMail);
			text.AppendLine();
			text.Append("Код компьютера: ");
			text.AppendLine(this.Hash);
			text.AppendLine();
			text.AppendLine(Delimiter);
			return text.ToString();
		}

		public bool Parse(string text)
		{
			int start = text.IndexOf(Delimiter);
			bool result;
			if (start < 0)
			{
				result = false;
			}
			else
			{
				// The search starts after start so that the first delimiter is not found a second
				// time.
				int end = text.IndexOf(Delimiter, start + 1);
				if (end < 0)
				{
					result = false;
				}
				else
				{
					// The slice keeps the first delimiter but not the second; the filter below
					// then drops the delimiter line.
					text = text.Substring(start, end - start);
					string[] values = text.Split(new string[]
					{
						System.Environment.NewLine
					}, System.StringSplitOptions.RemoveEmptyEntries);
					// Exactly five lines must remain, and they are mapped to fields by position,
					// not by label. A value that spans lines changes the count and fails the
					// parse. An empty value still leaves its label line, so the count holds.
					values = System.Linq.Enumerable.ToArray<string>(System.Linq.Enumerable.Where<string>(values, (string t) => t.Length > 0 && t != Delimiter));
					if (values.Length != 5)
					{
						result = false;
					}
					else
					{
						this.Name = this.GetValue(values[0]);
						this.Person = this.GetValue(values[1]);
						this.Phone = this.GetValue(values[2]);
						this.EMail = this.GetValue(values[3]);
						this.Hash = this.GetValue(values[4]);
						result = true;
					}
				}
			}
			return result;
		}

		private string GetValue(string str)
		{
			// Only the first colon is used, so a value may contain colons: "Название организации:
			// A:B" gives "A:B". Colons at the start of the value itself are also trimmed away.
			int pos = str.IndexOf(':');
			string result;
			if (pos < 0)
			{
				result = System.String.Empty;
			}
			else
			{
				result = str.Substring(pos).TrimStart(new char[]
				{
					':'
				}).Trim();
			}
			return result;
		}

		public void ReadSystemInfo()
		{
			this.MachineName = System.Environment.MachineName;
			// If several objects are returned, the last one wins; if none are returned, the field
			// keeps its old value.
			System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM CIM_OperatingSystem");
			foreach (System.Management.ManagementObject queryObj in searcher.Get())
			{
				this.OSSerialNumber = queryObj["SerialNumber"].ToString();
			}
			// Only a local fixed disk named C: is read.
			System.Management.ManagementObjectSearcher diskSearcher = new System.Management.ManagementObjectSearcher("select * from Win32_LogicalDisk where DriveType = 3 and Name = 'C:'");
			foreach (System.Management.ManagementObject diskQueryObj in diskSearcher.Get())
			{
				this.LogicalDiskSerialNumber = diskQueryObj["VolumeSerialNumber"].ToString();
			}
		}

		public void CalcHash()
		{
			System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
			string hashData = System.String.Format("{0} | {1} | {2}", this.MachineName, this.OSSerialNumber, this.LogicalDiskSerialNumber);
			byte[] buffer = System.Text.Encoding.UTF8.GetBytes(hashData);
			byte[] data = md5.ComputeHash(buffer);
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int i = 0; i < data.Length; i++)
			{
				// MD5 gives 16 bytes, written as 32 hex digits. A dash goes before bytes 4, 8 and
				// 12, which makes four groups of eight digits, such as "0123ABCD-…".
				if (i > 0 && i % 4 == 0)
				{
					sb.Append("-");
				}
				sb.Append(data[i].ToString("X2"));
			}
			this.Hash = sb.ToString();
		}
	}
}
