/*
 * Declares plain descriptor classes for kinds of data values: identifier, text, string, integer,
 * decimal, date-time and flag. Each stores a public Name given to its constructor. The string kind
 * adds a Length, the integer kind a range, and the decimal kind precision, scale and a range. The
 * classes only hold these values in public fields and do no checking of their own.
 */
using System;
using Library;

namespace DataNetModule {
    // Идентификатор
    public class DataIdentity {
        public string Name;
        public DataIdentity(string Name) { this.Name = Name; }
    }
    // Текст
    public class DataText {
        public string Name;
        public DataText(string Name) { this.Name = Name; }
    }
    // Строка
    public class DataString {
        public string Name;
        public int Length;
        public DataString(string Name, int Length) {
            this.Name = Name;
            this.Length = Length;
        }
    }
    // Целое
    public class DataInteger {
        public string Name;
        public long Minimum;
        public long Maximum;
        public DataInteger(string Name) {
            this.Name = Name;
            // Without explicit bounds the range covers every long value, from long.MinValue to
            // long.MaxValue.
            this.Minimum = long.MinValue;
            this.Maximum = long.MaxValue;
        }
        public DataInteger(string Name, long Minimum, long Maximum) {
            this.Name = Name;
            this.Minimum = Minimum;
            this.Maximum = Maximum;
        }
    }
    // Десятичное
    public class DataDecimal {
        public string Name;
        public int Precision;
        public int Scale;
        public Decimal Minimum;
        public Decimal Maximum;
        public DataDecimal(string Name, int Precision, int Scale) {
            this.Name = Name;
            this.Precision = Precision;
            this.Scale = Scale;
            // Only Precision and Scale are taken here, so the bounds default to the full range of
            // decimal.
            this.Minimum = Decimal.MinValue;
            this.Maximum = Decimal.MaxValue;
        }
        public DataDecimal(string Name, int Precision, int Scale,
            Decimal Minimum, Decimal Maximum
        ) {
            this.Name = Name;
            this.Precision = Precision;
            this.Scale = Scale;
            this.Minimum = Minimum;
            this.Maximum = Maximum;
        }
    }
    // Дата и время
    public class DataDateTime {
        public string Name;
        public DataDateTime(string Name) { this.Name = Name; }
    }
    // Флаг
    public class DataBoolean {
        public string Name;
        public DataBoolean(string Name) { this.Name = Name; }
    }
}
