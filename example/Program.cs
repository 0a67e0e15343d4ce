/*
 * Main picks its mode by argument count and turns each outcome into an exit code. It returns 0
 * when a request is printed, 1 when validation or parsing fails, and 2 for any other count.
 * Validation failures go to standard error with the field BadField names.
 */
namespace MiviZa.Bavaria.BavariaKeyGen
{
	/// <summary>
	/// With four arguments, composes and checks this computer's request; with one, reads a request
	/// back from a file.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			DemandData demand = new DemandData();
			int result;
			if (args.Length == 4)
			{
				demand.ReadSystemInfo();
				// CalcHash derives the code from the machine name and serial numbers that
				// ReadSystemInfo has just stored, so it must run second.
				demand.CalcHash();
				demand.Fill(args[0], args[1], args[2], args[3], demand.Hash);
				string message = demand.Validate();
				if (message != null)
				{
					System.Console.Error.WriteLine(message);
					System.Console.Error.WriteLine("BadField: " + demand.BadField);
					result = 1;
				}
				else
				{
					System.Console.Write(demand.ToString());
					result = 0;
				}
			}
			else
			{
				if (args.Length == 1)
				{
					if (!demand.Parse(System.IO.File.ReadAllText(args[0], System.Text.Encoding.UTF8)))
					{
						System.Console.Error.WriteLine("The file holds no request: " + args[0]);
						result = 1;
					}
					else
					{
						System.Console.Write(demand.ToShortString());
						result = 0;
					}
				}
				else
				{
					System.Console.Error.WriteLine("Usage: Example <organisation> <representative> <phone> <e-mail> | Example <request file>");
					result = 2;
				}
			}
			return result;
		}
	}
}
