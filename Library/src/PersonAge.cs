using System;

namespace Library
{
	public class PersonAge
	{
		// age at the last birthday
		public static int CalcAgeLast(DateTime dob, DateTime today)
		{
			int age = today.Year - dob.Year;
			if (today.Month < dob.Month || (today.Month == dob.Month && today.Day < dob.Day)) age--;
			return age;
		}

		public static int CalcAgeLast(DateTime dob)
		{
			return CalcAgeLast(dob, DateTime.Today);
		}

		// age at the nearest birthday: the last one, or the next one when it is less than half a year away
		public static int CalcAgeNearest(DateTime dob, DateTime today)
		{
			int age = CalcAgeLast(dob, today);
			DateTime last = dob.AddYears(age);
			if (today >= last.AddMonths(6)) age++;
			return age;
		}

		public static int CalcAgeNearest(DateTime dob)
		{
			return CalcAgeNearest(dob, DateTime.Today);
		}
	}
}
