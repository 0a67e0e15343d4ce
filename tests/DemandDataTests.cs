/*
 * Tests DemandData's round trip through its full and short texts, and that a refused Parse changes
 * no field. Also tests the order of Validate's checks, the BadField it leaves, and that CalcHash
 * turns fixed machine values into known codes.
 */
using MiviZa.Bavaria.BavariaKeyGen;
using Xunit;

namespace MiviZa.Bavaria.BavariaKeyGen.Tests
{
	public class DemandDataTests
	{
		/// <summary>
		/// Baseline request with Cyrillic text and an empty phone. It passes Validate, and each
		/// call gives a fresh instance.
		/// </summary>
		private static DemandData Filled()
		{
			DemandData demand = new DemandData();
			demand.Fill("ООО Ромашка", "Иванов Иван Иванович", "", "ivanov@example.ru", "AB:CD");
			return demand;
		}

		private static void AssertFields(DemandData expected, DemandData actual)
		{
			Assert.Equal(expected.Name, actual.Name);
			Assert.Equal(expected.Person, actual.Person);
			Assert.Equal(expected.Phone, actual.Phone);
			Assert.Equal(expected.EMail, actual.EMail);
			Assert.Equal(expected.Hash, actual.Hash);
		}

		[Fact]
		public void ComposedRequestReadsBackFromEitherText()
		{
			DemandData demand = Filled();
			string text = demand.ToString();
			// The full text opens with a fixed heading and ends with the short form, so Parse can
			// find the block in either.
			Assert.StartsWith("Заявка на получение ключа активации", text);
			Assert.EndsWith(demand.ToShortString(), text);
			DemandData full = new DemandData();
			Assert.True(full.Parse(text));
			AssertFields(demand, full);
			DemandData block = new DemandData();
			Assert.True(block.Parse(demand.ToShortString()));
			AssertFields(demand, block);
		}

		[Theory]
		[InlineData("Название организации: ООО Ромашка")]
		[InlineData(DemandData.Delimiter + "\nНазвание организации: ООО Ромашка\n")]
		[InlineData(DemandData.Delimiter + "\nА: 1\nБ: 2\nВ: 3\nГ: 4\n" + DemandData.Delimiter)]
		public void ParseRefusesTextWithoutFiveLineBlock(string text)
		{
			// When Parse returns false, every field must stay as Filled set it.
			DemandData demand = Filled();
			Assert.False(demand.Parse(text));
			AssertFields(Filled(), demand);
		}

		/// <summary>
		/// Rows follow the check order Name, Person, EMail, Hash. An empty field fails, and so do
		/// values such as a name with an ampersand or an address without @. The phone is always
		/// empty here and never fails.
		/// </summary>
		[Theory]
		[InlineData("", "", "", "", "Name")]
		[InlineData("Ромашка & Ко", "", "", "", "Name")]
		[InlineData("Ромашка", "", "", "", "Person")]
		[InlineData("Ромашка", "Иванов №1", "", "", "Person")]
		[InlineData("Ромашка", "Иванов", "", "", "EMail")]
		[InlineData("Ромашка", "Иванов", "ivanov.example.ru", "", "EMail")]
		[InlineData("Ромашка", "Иванов", "ivanov@example.ru", "", "Hash")]
		public void ValidateReportsFirstFailingRule(string name, string person, string email, string hash, string badField)
		{
			DemandData demand = new DemandData();
			demand.Fill(name, person, "", email, hash);
			Assert.False(string.IsNullOrEmpty(demand.Validate()));
			Assert.Equal(badField, demand.BadField);
		}

		[Fact]
		public void ValidRequestPassesAndKeepsBadField()
		{
			DemandData demand = new DemandData();
			// Validate on an empty request sets BadField to Name, and the later passing call
			// returns null without clearing it.
			demand.Validate();
			DemandData valid = Filled();
			demand.Fill(valid.Name, valid.Person, valid.Phone, valid.EMail, valid.Hash);
			Assert.Null(demand.Validate());
			Assert.Equal("Name", demand.BadField);
		}

		/// <summary>
		/// Fixed inputs give four dash-joined groups of eight hex digits, and a null disk serial
		/// still yields a code.
		/// </summary>
		[Theory]
		[InlineData("A1B2C3D4", "8CAC0104-06DA7442-167DA4AA-AC5BB799")]
		[InlineData(null, "C80E5CDD-1BB86ABF-321D2610-A7C54A4C")]
		public void CalcHashGivesComputerCode(string diskSerial, string code)
		{
			DemandData demand = new DemandData();
			demand.MachineName = "PC-01";
			demand.OSSerialNumber = "00330-80000-00000-AA123";
			demand.LogicalDiskSerialNumber = diskSerial;
			demand.CalcHash();
			Assert.Equal(code, demand.Hash);
		}

		[Fact]
		public void ReadSystemInfoReadsThisComputer()
		{
			DemandData demand = new DemandData();
			demand.ReadSystemInfo();
			Assert.Equal(System.Environment.MachineName, demand.MachineName);
			Assert.False(string.IsNullOrEmpty(demand.OSSerialNumber));
			Assert.False(string.IsNullOrEmpty(demand.LogicalDiskSerialNumber));
		}
	}
}
