/*
 * Models a date field on a form: it holds an optional date, limits on that date, a display pattern
 * and three script bodies. The Value accessors clamp every date into whichever limits are active,
 * and the Valid flag tells an entered date from an empty field. PropSet (the scripted path) and
 * InputOff (the on-screen editor path) both compare the new state with a snapshot, run the
 * OnChange script, and roll back if it returns true. FileOut/FileIn write and read a binary layout
 * gated by a leading version byte, and DataOut/DataIn carry only the limits and value as XML
 * attributes. Style and Format changes call Design, which resizes font_size to fit the area.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Xml;

namespace Library
{
    // ////////////////////////////////////////////////////////////////////////
    // class IFormsDataDate
    // /////////////////////////////////////////////////////////////////////////

    public class IFormsDataDate: IFormsData
    {
        /// <summary>
        /// Script bodies run through Parent.Parent.DoScript: OnEntry when the editor opens,
        /// OnChange after a change is committed, OnExit when the editor closes. A bool true result
        /// from OnEntry or OnChange vetoes the step. Scripts wraps each non-blank body in its own
        /// Sub block.
        /// </summary>
        public string OnEntry;
        public string OnExit;
        public string OnChange;

        /// <summary>
        /// When above zero, ToCanvas, Paint and Show hand the text to the FixLen helpers with this
        /// count instead of drawing it at the area corner. FileOut casts it to Int16, so only
        /// values that fit in 16 bits survive a save and reload.
        /// </summary>
        public int FixedLen;

        /// <summary>
        /// Written last by FileOut and read back by FileIn only when the stored version byte is
        /// above zero. Import copies it, and nothing else in this class reads it.
        /// </summary>
        public string FromSig;

        // /////////////////////////////////////////////////////////////////////
        // value and limits
        // /////////////////////////////////////////////////////////////////////

        private int my_style;

        /// <summary>
        /// Custom date pattern. my_mask uses it only while the style is Custom and the text is not
        /// blank; otherwise the short date pattern applies.
        /// </summary>
        private string my_format;

        /// <summary>
        /// Hold MinValueType/MaxValueType members as plain ints. The Value accessors clamp whenever
        /// a test is above zero. InputOff treats the Value and Today members separately, comparing
        /// against the stored limit or the current date.
        /// </summary>
        private int my_min_test;
        private int my_max_test;

        /// <summary>
        /// The clamp limits. The MinTest/MaxTest setters reset them to today's date, so in Today
        /// mode the Value accessors clamp against the day the test was set, while InputOff compares
        /// against the current day. They are persisted only in Value mode.
        /// </summary>
        private DateTime my_min;
        private DateTime my_max;

        /// <summary>
        /// False means no date has been entered. Clearing it through the Valid setter also resets
        /// my_value to today, so a later switch back to valid starts from a known date.
        /// </summary>
        private bool my_valid;

        /// <summary>
        /// The raw stored date. Readers should go through Value, which re-applies the current
        /// limits, so raising a limit later changes what is returned without rewriting this field.
        /// </summary>
        private DateTime my_value;

        // /////////////////////////////////////////////////////////////////////
        // the font size is the maximum which will fit in the rectangle
        // /////////////////////////////////////////////////////////////////////

        private int font_size;

        // /////////////////////////////////////////////////////////////////////
        // constructor
        // /////////////////////////////////////////////////////////////////////

        public IFormsDataDate()
        {
            // An empty script contributes no Sub block to Scripts, and DoScript receives an empty
            // string for it.
            OnEntry = string.Empty;
            OnExit = string.Empty;
            OnChange = string.Empty;

            FixedLen = 0;

            FromSig = string.Empty;

            my_style = 0;

            my_format = string.Empty;

            // Both limit tests start at None, so a new field clamps nothing until MinTest,
            // MaxTest, Min or Max is set.
            my_min_test = (int)my_template.MinValueType.None;
            my_max_test = (int)my_template.MaxValueType.None;

            // The limits default to today only so they hold a defined date; they are not consulted
            // while the tests are None.
            my_min = DateTime.Today;
            my_max = DateTime.Today;

            my_valid = false;

            // The field starts empty (invalid) with a placeholder value of today, the same state
            // the Valid setter produces on false.
            my_value = DateTime.Today;

            // Zero until Design runs through the Style or Format setters, so ToCanvas and Paint
            // would use a zero size on an object never designed.
            font_size = 0;
        }

        // /////////////////////////////////////////////////////////////////////
        // property to access the scripts
        // /////////////////////////////////////////////////////////////////////

        public override string Scripts
        {
            get
            {
                // The base scripts come first, followed by the entry, exit and change blocks in
                // that order. Example: with Name "D1" and OnEntry "x", the entry block is CRLF
                // CRLF "Sub D1_Entry  {}" CRLF "x" CRLF "EndSub" CRLF.
                string res = base.Scripts;

                string entry;

                // Trim is used only for the emptiness test, so a body holding only spaces or line
                // breaks produces no block, while a non-blank body is inserted untrimmed.
                if (OnEntry.Trim().Length != 0)
                {
                    entry = "\r\n\r\nSub "
                            + Name
                            + "_Entry" + "  {}\r\n"
                            + OnEntry
                            + "\r\nEndSub\r\n";
                }
                else
                {
                    entry = string.Empty;
                }

                string exit;

                if (OnExit.Trim().Length != 0)
                {
                    exit = "\r\n\r\nSub "
                           + Name
                           + "_Exit" + "   {}\r\n"
                           + OnExit
                           + "\r\nEndSub\r\n";
                }
                else
                {
                    exit = string.Empty;
                }

                string change;

                if (OnChange.Trim().Length != 0)
                {
                    change = "\r\n\r\nSub "
                             + Name
                             + "_Change" + " {}\r\n"
                             + OnChange
                             + "\r\nEndSub\r\n";
                }
                else
                {
                    change = string.Empty;
                }

                // Blocks that were skipped are empty strings, so the concatenation never adds
                // stray separators for missing scripts.
                res = res + entry + exit + change;

                return (res);
            }
        }

                // /////////////////////////////////////////////////////////////////////
        // status of the data
        // /////////////////////////////////////////////////////////////////////

        public override string Status
        {
            get
            {
                string res = string.Empty;

                // A message appears only when all four conditions hold: the field is visible,
                // enabled, required and still empty. Any other combination returns an empty
                // string.
                if (Visible == true && Enable == true && Require == true && Valid == false)
                {
                    res = Parent.Parent.GetString("RequireEnter")
                          + " " + Title;
                }

                return (res);
            }
        }

        // /////////////////////////////////////////////////////////////////////
        // property to access the style
        // /////////////////////////////////////////////////////////////////////

        public int Style
        {
            get
            {
                return (my_style);
            }

            set
            {
                // Only the Short, Long and Custom members are accepted. Any other number throws
                // before my_style changes, and Design is then not reached.
                switch (value)
                {
                    case (int)my_template.DateStyle.Short:
                    case (int)my_template.DateStyle.Long:
                    case (int)my_template.DateStyle.Custom:
                        {
                            my_style = value;
                        }
                        break;

                    default:
                        {
                            throw
                                (
                                    new Exception
                                    (
                                        "Invalid \"Style\" for "
                                        + Type
                                        + "\""
                                        + Name
                                        + "\""
                                    )
                                );
                        }
                }

                // The pattern can change width, so the font is refitted. Design reads
                // Parent.Parent, which must already be set when Style is assigned, including
                // during FileIn and Import.
                Design();
            }
        }

        // /////////////////////////////////////////////////////////////////////
        // property to access the custom format
        // /////////////////////////////////////////////////////////////////////

        public string Format
        {
            get
            {
                return (my_format);
            }

            set
            {
                my_format = value;
                // Outside Custom style the format does not reach my_mask, so no refit is needed.
                // FileIn and Import assign Style before Format, so a custom pattern is measured
                // after the style is known.
                if (my_style == (int)my_template.DateStyle.Custom)
                {
                    Design();
                }
            }
        }

        // /////////////////////////////////////////////////////////////////////
        // property to access the minimum value test options
        // /////////////////////////////////////////////////////////////////////

        public int MinTest
        {
            get
            {
                return (my_min_test);
            }

            set
            {
                // The same three-member check as Style. An unknown number throws and leaves both
                // the test and my_min untouched.
                switch (value)
                {
                    case (int)my_template.MinValueType.None:
                    case (int)my_template.MinValueType.Value:
                    case (int)my_template.MinValueType.Today:
                        {
                            my_min_test = value;
                        }
                        break;

                    default:
                        {
                            throw
                                (
                                    new Exception
                                    (
                                        "Invalid \"MinTest\" for "
                                        + Type
                                        + "\""
                                        + Name
                                        + "\""
                                    )
                                );
                        }
                }

                // Assigning MinTest always resets the minimum to today. Callers that restore a
                // Value-mode limit must therefore set MinTest first and Min after it, as FileIn,
                // Import and PropSet do.
                my_min = DateTime.Today;
            }
        }

        // /////////////////////////////////////////////////////////////////////
        // property to access the maximum value test options
        // /////////////////////////////////////////////////////////////////////

        public int MaxTest
        {
            get
            {
                return (my_max_test);
            }

            set
            {
                // Mirror of MinTest: an unknown MaxValueType number throws, and a valid one
                // replaces the test.
                switch (value)
                {
                    case (int)my_template.MaxValueType.None:
                    case (int)my_template.MaxValueType.Value:
                    case (int)my_template.MaxValueType.Today:
                        {
                            my_max_test = value;
                        }
                        break;

                    default:
                        {
                            throw
                                (
                                    new Exception
                                    (
                                        "Invalid \"MaxTest\" for "
                                        + Type
                                        + "\""
                                        + Name
                                        + "\""
                                    )
                                );
                        }
                }

                // Like MinTest, this discards any earlier maximum, so Max must be assigned after
                // MaxTest.
                my_max = DateTime.Today;
            }
        }

        // /////////////////////////////////////////////////////////////////////
        // property to access the minimum value
        // /////////////////////////////////////////////////////////////////////

        public DateTime Min
        {
            get
            {
                return (my_min);
            }

            set
            {
                // Assigning a minimum always switches the test to Value mode, even if it was None
                // or Today. The stored my_value is not re-clamped here; only later reads of Value
                // see the new limit.
                my_min = value;
                my_min_test = (int)my_template.MinValueType.Value;
            }
        }

        // /////////////////////////////////////////////////////////////////////
        // property to access the maximum value
        // /////////////////////////////////////////////////////////////////////

        public DateTime Max
        {
            get
            {
                return (my_max);
            }

            set
            {
                // Same as Min: the maximum becomes a fixed-value limit, and existing data is
                // clamped only when read.
                my_max = value;
                my_max_test = (int)my_template.MaxValueType.Value;
            }
        }

        // /////////////////////////////////////////////////////////////////////
        // property to access the valid status of the data
        // /////////////////////////////////////////////////////////////////////

        public bool Valid
        {
            get
            {
                return (my_valid);
            }

            set
            {
                // Setting true keeps whatever my_value holds. Setting false replaces it with
                // today, so an earlier date cannot reappear when the field is made valid again
                // without a new Value.
                my_valid = value;
                if (my_valid == false)
                {
                    my_value = DateTime.Today;
                }
            }
        }

        // /////////////////////////////////////////////////////////////////////
        // property to access the filler value
        // /////////////////////////////////////////////////////////////////////

        public DateTime Value
        {
            get
            {
                DateTime val = my_value;

                // The minimum is applied first and the maximum second. If both are active and the
                // minimum is later than the maximum, the maximum wins. Example: min 10 Jan, max 5
                // Jan, stored 1 Jan gives 10 Jan, then 5 Jan.
                if (my_min_test > 0)
                {
                    if (val < my_min)
                    {
                        val = my_min;
                    }
                }

                if (my_max_test > 0)
                {
                    if (val > my_max)
                    {
                        val = my_max;
                    }
                }

                return (val);
            }

            set
            {
                // The incoming date is clamped with the same rules as the getter before it is
                // stored. Example: min 1 Mar active and 20 Feb assigned stores 1 Mar.
                DateTime val = value;

                if (my_min_test > 0)
                {
                    if (val < my_min)
                    {
                        val = my_min;
                    }
                }

                if (my_max_test > 0)
                {
                    if (val > my_max)
                    {
                        val = my_max;
                    }
                }

                my_value = val;
                // Assigning any date marks the field valid. Code that restores an empty state must
                // set Valid after Value, not before.
                my_valid = true;
            }
        }

        // /////////////////////////////////////////////////////////////////////
        // determine the mask pattern
        // /////////////////////////////////////////////////////////////////////

        private string my_mask
        {
            get
            {
                string res = string.Empty;

                // Selects the .NET date pattern for the style from the parent's
                // DateTimeFormatInfo. A style matching none of the three cases leaves an empty
                // pattern, which DateTime.ToString treats as its general format.
                switch (my_style)
                {
                    case (int)my_template.DateStyle.Short:
                        {
                            res = Parent.Parent.InfoDateTime.ShortDatePattern;
                        }
                        break;

                    case (int)my_template.DateStyle.Long:
                        {
                            res = Parent.Parent.InfoDateTime.LongDatePattern;
                        }
                        break;

                    case (int)my_template.DateStyle.Custom:
                        {
                            // A blank custom format falls back to the short pattern, so the field
                            // never formats with a whitespace-only pattern.
                            if (my_format.Trim().Length > 0)
                            {
                                res = my_format;
                            }
                            else
                            {
                                res = Parent.Parent.InfoDateTime.ShortDatePattern;
                            }
                        }
                        break;
                }

                return (res);
            }
        }

        // /////////////////////////////////////////////////////////////////////
        // determine the type
        // /////////////////////////////////////////////////////////////////////

        public override string Type
        {
            get
            {
                // Returned as a fixed word and used in the Style, MinTest and MaxTest error
                // messages.
                string res = "Date";

                return (res);
            }
        }

        // /////////////////////////////////////////////////////////////////////
        // determine the mode
        // /////////////////////////////////////////////////////////////////////

        public override int Mode
        {
            get
            {
                int res = 2;

                return (res);
            }
        }

        // /////////////////////////////////////////////////////////////////////
        // to string: used by InfoForm
        // /////////////////////////////////////////////////////////////////////

        public override string ToString()
        {
            // Uses the clamped Value and the parent's culture info. It does not check Valid, so an
            // empty field yields today's date, clamped, in the current pattern.
            string res = Value.ToString(my_mask, Parent.Parent.InfoDateTime);

            return (res);
        }

        // /////////////////////////////////////////////////////////////////////
        // file out
        // /////////////////////////////////////////////////////////////////////

        public override void FileOut(FileStream f)
        {
            // The base class writes its own part first. FileIn reads in exactly the same order, so
            // any field added here must be added to both methods at the same position.
            base.FileOut(f);

            UTF8Encoding utf8 = new UTF8Encoding();

            // file format version

            ByteStream.PutByte(f, (byte)2);

            // entry script

            byte[] b = utf8.GetBytes(OnEntry);

            // Strings are stored as a length prefix followed by raw UTF-8 bytes with no
            // terminator. The prefix counts bytes, not characters.
            int count = b.Length;
            ByteStream.PutInt32(f, count);
            f.Write(b, 0, count);

            // exit script

            b = utf8.GetBytes(OnExit);

            count = b.Length;
            ByteStream.PutInt32(f, count);
            f.Write(b, 0, count);

            // on change handler

            b = utf8.GetBytes(OnChange);

            count = b.Length;
            ByteStream.PutInt32(f, count);
            f.Write(b, 0, count);

            // fixed length option

            ByteStream.PutInt16(f, (Int16)FixedLen);

            // style of mask

            ByteStream.PutByte(f, (byte)Style);

            // format for custom mask

            b = utf8.GetBytes(Format);

            count = b.Length;
            // Unlike the scripts, the custom format gets a 16-bit length prefix, so FileIn must
            // read it with GetInt16.
            ByteStream.PutInt16(f, (Int16)count);
            f.Write(b, 0, count);

            // nature of minimum value limit

            ByteStream.PutByte(f, (byte)MinTest);

            // minimum value

            if (MinTest == (int)my_template.MinValueType.Value)
            {
                ByteStream.PutDateTime(f, Min);
            }

            // nature of maximum value limit

            ByteStream.PutByte(f, (byte)MaxTest);

            // maximum value

            if (MaxTest == (int)my_template.MaxValueType.Value)
            {
                ByteStream.PutDateTime(f, Max);
            }

            // value

            if (Valid == false)
            {
                // The flag byte is 0 for an empty field and 255 for a valid one followed by the
                // clamped date. FileIn treats any non-zero byte as valid.
                ByteStream.PutByte(f, (byte)0);
            }
            else
            {
                ByteStream.PutByte(f, (byte)255);
                ByteStream.PutDateTime(f, Value);
            }

            b = utf8.GetBytes(FromSig);

            count = b.Length;
            ByteStream.PutInt32(f, count);
            // FromSig goes last, so layouts older than version 1 simply end before it.
            f.Write(b, 0, count);
        }

        // /////////////////////////////////////////////////////////////////////
        // file in
        // /////////////////////////////////////////////////////////////////////

        public override void FileIn(FileStream f)
        {
            // Base data must be read first to stay aligned with FileOut.
            base.FileIn(f);

            // file format version

            int format = ByteStream.GetByte(f);

            // Each block below reads its length and then exactly that many bytes into a fresh
            // buffer, before decoding them as UTF-8.
            UTF8Encoding utf8 = new UTF8Encoding();

            // entry script

            int count = ByteStream.GetInt32(f);
            byte[] b = new byte[count];
            f.Read(b, 0, count);
            OnEntry = utf8.GetString(b, 0, count);

            // exit script

            count = ByteStream.GetInt32(f);
            b = new byte[count];
            f.Read(b, 0, count);
            OnExit = utf8.GetString(b, 0, count);

            // on change handler

            count = ByteStream.GetInt32(f);
            b = new byte[count];
            f.Read(b, 0, count);
            OnChange = utf8.GetString(b, 0, count);

            // fixed length option

            if (format > 1)
            {
                // Files older than version 2 have no FixedLen entry, so the value set before the
                // call (0 from the constructor) is kept.
                FixedLen = ByteStream.GetInt16(f);
            }

            // style of mask

            Style = ByteStream.GetByte(f);

            // format for custom mask

            if (format > 1)
            {
                count = ByteStream.GetInt16(f);
                b = new byte[count];
                f.Read(b, 0, count);
                // Assigned after Style so that, in Custom style, Design measures the loaded
                // pattern.
                Format = utf8.GetString(b, 0, count);
            }

            // nature of minimum value limit

            MinTest = ByteStream.GetByte(f);

            // minimum value

            if (MinTest == (int)my_template.MinValueType.Value)
            {
                Min = ByteStream.GetDateTime(f);
            }

            // nature of maximum value limit

            MaxTest = ByteStream.GetByte(f);

            // maximum value

            if (MaxTest == (int)my_template.MaxValueType.Value)
            {
                Max = ByteStream.GetDateTime(f);
            }

            // value

            if (ByteStream.GetByte(f) == 0)
            {
                // Going through the setter also resets the stored value to today.
                Valid = false;
            }
            else
            {
                Valid = true;
                // Valid is set and then Value. The setter clamps the stored date against the
                // limits loaded above, so a saved date outside them is pulled to the nearer limit.
                Value = ByteStream.GetDateTime(f);
            }

            // Files of version 0 end before this block, leaving FromSig at its earlier value.
            if (format > 0)
            {
                // financial institution signature

                count = ByteStream.GetInt32(f);
                b = new byte[count];
                f.Read(b, 0, count);
                FromSig = utf8.GetString(b, 0, count);
            }
        }

        // /////////////////////////////////////////////////////////////////////
        // data out to XmlElement for FormData or TData
        // /////////////////////////////////////////////////////////////////////

        public override void DataOut(XmlElement e)
        {
            // The element carries only the limits, the Valid flag and the value. The style, format
            // and test modes are not written, so DataIn depends on this object's MinTest/MaxTest
            // already matching the writer's.
            base.DataOut(e);

            // minimum

            if (MinTest == (int)my_template.MinValueType.Value)
            {
                // Only Value-mode limits are written. A Today-mode limit has no stored date of its
                // own.
                e.SetAttribute("Min", MyConvert.ToString(Min));
            }

            // maximum

            if (MaxTest == (int)my_template.MaxValueType.Value)
            {
                e.SetAttribute("Max", MyConvert.ToString(Max));
            }

            // valid

            e.SetAttribute("Valid", MyConvert.ToString(Valid));

            // value

            if (Valid == true)
            {
                // The value attribute is omitted for an empty field, so readers must look at Valid
                // first.
                e.SetAttribute("Value", MyConvert.ToString(Value));
            }
        }

        // /////////////////////////////////////////////////////////////////////
        // data in from XmlElement for FormData or TData
        // /////////////////////////////////////////////////////////////////////

        public override void DataIn(XmlElement e)
        {
            base.DataIn(e);

            // minimum

            if (MinTest == (int)my_template.MinValueType.Value)
            {
                // A Min attribute is read only when the current test is already Value; one present
                // in any other mode is ignored. A missing attribute keeps the current limit.
                if (e.HasAttribute("Min") == true)
                {
                    Min = MyConvert.ToDateTime(e.GetAttribute("Min"));
                }
            }

            // maximum

            if (MaxTest == (int)my_template.MaxValueType.Value)
            {
                if (e.HasAttribute("Max") == true)
                {
                    Max = MyConvert.ToDateTime(e.GetAttribute("Max"));
                }
            }

            // valid

            if (e.HasAttribute("Valid") == true)
            {
                // Without a Valid attribute the flag is unchanged. With Valid false, the setter
                // also resets the stored date to today.
                Valid = MyConvert.ToBoolean(e.GetAttribute("Valid"));
            }

            // value

            if (Valid == true)
            {
                // Value is read only after Valid is known to be true. The setter then clamps it
                // against the limits just loaded.
                if (e.HasAttribute("Value") == true)
                {
                    Value = MyConvert.ToDateTime(e.GetAttribute("Value"));
                }
            }
        }

        // /////////////////////////////////////////////////////////////////////
        // get property
        // /////////////////////////////////////////////////////////////////////

        public override object PropGet(string n)
        {
            object ss = null;

            // Names are matched after trimming and upper-casing, so " value" and "Value" both
            // reach the VALUE case. Unknown names go to the base class. VALUE returns the clamped
            // date even for an empty field.
            switch (n.Trim().ToUpper())
            {
                case "MIN":
                    {
                        ss = Min;
                    }
                    break;

                case "MAX":
                    {
                        ss = Max;
                    }
                    break;

                case "VALID":
                    {
                        ss = Valid;
                    }
                    break;

                case "VALUE":
                    {
                        ss = Value;
                    }
                    break;

                default:
                    {
                        ss = base.PropGet(n);
                    }
                    break;
            }

            return (ss);
        }

        // /////////////////////////////////////////////////////////////////////
        // set property
        // /////////////////////////////////////////////////////////////////////

        public override bool PropSet(string n, object data)
        {
            // In this method the flag is true when the change stands or nothing changed, and false
            // when the OnChange script vetoed the change and it was rolled back. The base class
            // decides for names not handled here.
            bool bad = false;

            string errs = "Property \"" + n.Trim() + "\"";

            // Case-insensitive, as in PropGet. Each handled case rejects a wrong data type with an
            // exception naming the property.
            switch (n.Trim().ToUpper())
            {
                case "MIN":
                    {
                        // A null limit means today's date.
                        if (data == null)
                        {
                            data = DateTime.Today;
                        }

                        if (data is DateTime)
                        {
                            bad = true; // error flag

                            int save0 = MinTest;
                            DateTime save1 = Min;

                            // Through the Min setter this also switches the test to Value mode.
                            Min = (DateTime)data;

                            // With no date entered there is nothing to re-clamp, so the new limit
                            // stands and true is returned.
                            if (Valid == false)
                            {
                                break;
                            }

                            // Pushes the current value back through the VALUE case. If the new
                            // limit moves the date, the change is detected, OnChange runs, and its
                            // veto is reported here.
                            bad = PropSet("Value", Value);

                            if (bad == true)
                            {
                                break;
                            }

                            // Rollback after a veto: the old test is restored first, which resets
                            // the minimum to today. The old date is then reapplied only when the
                            // old test was Value mode.
                            MinTest = save0;

                            if (MinTest != (int)my_template.MinValueType.Value)
                            {
                                break;
                            }

                            Min = save1;
                        }
                        else
                        {
                            throw
                                (
                                    new Exception
                                    (
                                        errs + " type mismatch"
                                    )
                                );
                        }
                    }
                    break;

                case "MAX":
                    {
                        // Same handling as MIN, mirrored for the maximum: null means today, the
                        // current value is re-clamped through VALUE, and a veto restores the old
                        // test and date.
                        if (data == null)
                        {
                            data = DateTime.Today;
                        }

                        if (data is DateTime)
                        {
                            bad = true; // error flag

                            int save0 = MaxTest;
                            DateTime save1 = Max;

                            Max = (DateTime)data;

                            if (Valid == false)
                            {
                                break;
                            }

                            bad = PropSet("Value", Value);

                            if (bad == true)
                            {
                                break;
                            }

                            MaxTest = save0;

                            if (MaxTest != (int)my_template.MaxValueType.Value)
                            {
                                break;
                            }

                            Max = save1;
                        }
                        else
                        {
                            throw
                                (
                                    new Exception
                                    (
                                        errs + " type mismatch"
                                    )
                                );
                        }
                    }
                    break;

                case "VALID":
                    {
                        // A null flag means the field is cleared.
                        if (data == null)
                        {
                            data = false;
                        }

                        if (data is bool)
                        {
                            bad = true; // error flag

                            // Snapshots the state for rollback. value0 is the raw stored date when
                            // valid and today otherwise, matching what the Valid setter produces
                            // for an empty field.
                            bool valid0 = Valid;

                            DateTime value0 = DateTime.Today;
                            if (Valid == true)
                            {
                                value0 = my_value;
                            }

                            // Setting false clears the stored date to today through the setter.
                            // Setting true keeps the current date.
                            Valid = (bool)data;

                            bool change = false;
                            // A change is either a flip of validity, or a still-valid field whose
                            // date differs. Example: valid to valid with an unchanged date counts
                            // as no change, so OnChange is not run.
                            if (Valid != valid0)
                            {
                                change = true;
                            }
                            else if (Valid == true && Value != value0)
                            {
                                change = true;
                            }

                            if (change == false)
                            {
                                break;
                            }

                            // The change is applied before the script runs, so the script sees the
                            // new state through PropGet.
                            object o = Parent.Parent.DoScript
                                       (
                                            OnChange,
                                            "Change for data " + Name
                                       );

                            // Only a bool true result vetoes. Any other result, including null or
                            // false, keeps the change and marks the document dirty.
                            if (o is bool && (bool)o == true)
                            {
                                Valid = valid0;
                                if (Valid == true)
                                {
                                    Value = value0;
                                }

                                bad = false;
                                break;
                            }

                            Parent.Parent.Dirty = true;
                        }
                        else
                        {
                            throw
                                (
                                    new Exception
                                    (
                                        errs + " type mismatch"
                                    )
                                );
                        }
                    }
                    break;

                case "VALUE":
                    {
                        if (data == null)
                        {
                            // A null date clears the field through the VALID case, so the change
                            // script and dirty marking apply as for any other clear.
                            bad = PropSet("Valid", false);
                            break;
                        }

                        if (data is DateTime)
                        {
                            bad = true; // error flag

                            bool valid0 = Valid;

                            DateTime value0 = DateTime.Today;
                            if (Valid == true)
                            {
                                value0 = my_value;
                            }

                            // The setter clamps the date and marks the field valid. The comparison
                            // below therefore uses the clamped value, so assigning a date that
                            // clamps to the current one counts as no change.
                            Value = (DateTime)data;

                            bool change = false;
                            if (Valid != valid0)
                            {
                                change = true;
                            }
                            else if (Valid == true && Value != value0)
                            {
                                // Example: valid 1 Mar, assigned 5 Mar, gives a change and runs
                                // OnChange. If the script returns true, the old flag and the 1 Mar
                                // date are put back and false is returned.
                                change = true;
                            }

                            if (change == false)
                            {
                                break;
                            }

                            object o = Parent.Parent.DoScript
                                       (
                                            OnChange,
                                            "Change for data " + Name
                                       );

                            if (o is bool && (bool)o == true)
                            {
                                Valid = valid0;
                                if (Valid == true)
                                {
                                    Value = value0;
                                }

                                bad = false;
                                break;
                            }

                            // Marked dirty only when a real change survived the script.
                            Parent.Parent.Dirty = true;
                        }
                        else
                        {
                            throw
                                (
                                    new Exception
                                    (
                                        errs + " type mismatch"
                                    )
                                );
                        }
                    }
                    break;

                default:
                    {
                        bad = base.PropSet(n, data);
                    }
                    break;
            }

            return (bad);
        }

        // /////////////////////////////////////////////////////////////////////
        // copy another data object for a load operation
        // /////////////////////////////////////////////////////////////////////

        public override void Import(object data)
        {
            // The base part is copied first. The cast throws if the source is not an
            // IFormsDataDate.
            base.Import(data);

            IFormsDataDate src = (IFormsDataDate)data;

            OnEntry = string.Copy(src.OnEntry);
            OnExit = string.Copy(src.OnExit);
            OnChange = string.Copy(src.OnChange);

            FixedLen = src.FixedLen;

            // Style precedes Format so the custom pattern is measured once the style is in place.
            // Both setters need the parent chain for Design.
            Style = src.Style;
            Format = string.Copy(src.Format);

            // The test is copied before the date because the MinTest setter resets Min. A
            // Today-mode source therefore gets today's date here, not the source's stored minimum.
            MinTest = src.MinTest;
            if (MinTest == (int)my_template.MinValueType.Value)
            {
                Min = src.Min;
            }

            MaxTest = src.MaxTest;
            if (MaxTest == (int)my_template.MaxValueType.Value)
            {
                Max = src.Max;
            }

            // Valid is copied before Value because the Value setter forces valid to true.
            // src.Value is the source's clamped date, clamped again here against the copied
            // limits.
            Valid = src.Valid;
            if (Valid == true)
            {
                Value = src.Value;
            }

            FromSig = string.Copy(src.FromSig);
        }

        // /////////////////////////////////////////////////////////////////////
        // value to canvas
        // /////////////////////////////////////////////////////////////////////

        public override void ToCanvas(Canvas c)
        {
            // An empty field draws nothing on the canvas.
            if (Valid == false)
            {
                return;
            }

            string s = Value.ToString(my_mask, Parent.Parent.InfoDateTime);

            // The canvas font is set before either drawing path runs, so both the fixed-length and
            // the plain path use the fitted size.
            c.FontSize = font_size;

            if (FixedLen > 0)
            {
                FixLenCanvas (FixedLen, c, s);
                return;
            }

            // the string starts on the left margin at the top of the area

            int x = my_area.Left;
            // The text is placed at the area's top-left corner with no alignment or clipping here.
            // SetFontSize has already sized it to fit the area.
            int y = my_area.Top;

            c.CursorX = x;
            c.CursorY = y;

            c.PutText(s);
        }

        // /////////////////////////////////////////////////////////////////////
        // show on picture box for 'design' and  'update'
        // /////////////////////////////////////////////////////////////////////

        public override void Show(int rx, int ry, Graphics gview, bool mark)
        {
            // Draws only in design mode, and only the fixed-length marks for a selected field with
            // FixedLen above zero.
            if (Parent.Parent.Design == false)
            {
                return;
            }

            if (mark == true)
            {
                if (FixedLen > 0)
                {
                    FixLenShow(FixedLen, rx, ry, gview);
                }
            }
        }

        // /////////////////////////////////////////////////////////////////////
        // paint on picture box for 'print' and 'view'
        // /////////////////////////////////////////////////////////////////////

        public override void Paint(int rx, int ry, Graphics gview)
        {
            // As in ToCanvas, an empty field paints nothing.
            if (Valid == false)
            {
                return;
            }

            string s = Value.ToString(my_mask, Parent.Parent.InfoDateTime);

            Color color = Parent.Parent.ColorOfData;

            SolidBrush z = new SolidBrush(color);

            // font_size is in points, and ry acts as pixels per inch. Example: 12 points at ry 96
            // gives a 16-pixel font.
            float f = (float)((font_size) * ry / 72.0);
            Font zf = new Font(font_name, f, GraphicsUnit.Pixel);

            if (FixedLen > 0)
            {
                FixLenPaint(FixedLen, rx, ry, gview, zf, z, s);
            }
            else
            {
                Rectangle tr = Area;
                // Area coordinates are in 1/1440-inch units. Example: Left 2880 at rx 96 gives x =
                // 192 pixels.
                int x = tr.Left * rx / 1440;
                int y = tr.Top * ry / 1440;

                gview.DrawString(s, zf, z, x, y);
            }

            // The font and brush are created on every call and disposed here after drawing.
            zf.Dispose();
            z.Dispose();
        }

        // /////////////////////////////////////////////////////////////////////
        // display input control
        // /////////////////////////////////////////////////////////////////////

        public override bool InputOn(int rx, int ry, Control parent, int cx, int cy)
        {
            bool bad = false;

            // The entry script runs before any control is created. A bool true result blocks
            // editing, and the method returns true without showing anything.
            object o = Parent.Parent.DoScript
                       (
                            OnEntry,
                            "Entry for data " + Name
                       );

            Parent.Parent.Clean();
            if (o is bool && (bool)o == true)
            {
                bad = true;
                return (bad);
            }

            // The undo snapshot travels in the control's Tag. InputOff reads it to detect a change
            // and to restore state after a veto from OnChange.
            InputTag undo = new InputTag();

            undo.UndoValid = Valid;
            if (Valid == true)
            {
                undo.UndoValue = Value;
            }

            // control dimensions

            int w = SystemInformation.VerticalScrollBarWidth;

            // The control is offset two pixels up and left of the given point. Its size adds the
            // scroll bar width plus four pixels to the area width, and four pixels to the height.
            // Example: width 2880 at rx 96 gives 192 + w + 4.
            cx = cx - 2;
            cy = cy - 2;

            int width = Area.Width * rx / 1440;
            int height = Area.Height * ry / 1440;

            int sx = width + w + 4;
            int sy = height + 4;

            // control properties

            CtrlDate zi = new CtrlDate();
            // The control receives a clone of the parent's culture info rather than the shared
            // object.
            zi.SetFormInfo((DateTimeFormatInfo)Parent.Parent.InfoDateTime.Clone());

            zi.Name = "input";
            zi.Tag = undo;

            zi.Location = new Point(cx, cy);
            zi.Size = new Size(sx, sy);

            zi.TabStop = false;

            float f = (float)(font_size) * ry / 72.0f;
            zi.Font = new Font(font_name, f, GraphicsUnit.Pixel);

            zi.Style = CtrlDateStyle.Custom;
            // The editor uses the same pattern as ToString and Paint, so what is typed matches
            // what is displayed.
            zi.CustomPattern = my_mask;

            zi.AllowNull = true;
            // An empty field opens as a null value. Otherwise the editor starts from the clamped
            // date.
            zi.NullValue = !Valid;
            if (Valid == true)
            {
                zi.Value = Value;
            }

            InputShow(parent, zi);

            return (bad);
        }

        // /////////////////////////////////////////////////////////////////////
        // hide input control
        // /////////////////////////////////////////////////////////////////////

        public override bool InputOff(Control input, bool cancel)
        {
            bool bad = false;

            // get the object

            CtrlDate zi = (CtrlDate)input;
            // Retrieves the snapshot that InputOn stored when it opened the control.
            InputTag undo = (InputTag)zi.Tag;

            // operation accepted

            if (cancel == false)
            {
                zi.Text = zi.Text;
                // Limit checks run only for a non-null entry. Clearing the field always passes
                // them.
                if (zi.NullValue == false)
                {
                    DateTime t = zi.Value;

                    string s;

                    // In Value mode the entry is compared with the stored minimum. In Today mode
                    // it is compared with the current date at the moment of confirmation, not with
                    // the date saved when the test was set.
                    switch (my_min_test)
                    {
                        case (int)my_template.MinValueType.Value:
                            {
                                if (t < Min)
                                {
                                    string caption = Parent.Parent.GetString("ErrHeading");
                                    string match = Parent.Parent.GetString("ErrDateMin");

                                    MyMessageBox.Show
                                    (
                                         Form.ActiveForm,
                                         match + Min.ToString(my_mask, Parent.Parent.InfoDateTime),
                                         caption,
                                         MessageBoxButtons.OK,
                                         MessageBoxIcon.Warning,
                                         1.0f,
                                         Parent.Parent.GetElement()
                                    );

                                    // Setting the flag keeps the editor open: the commit, change
                                    // script, hide and exit script all depend on it staying false.
                                    bad = true;
                                }
                            }
                            break;

                        case (int)my_template.MinValueType.Today:
                            {
                                if (t < DateTime.Today)
                                {
                                    string caption = Parent.Parent.GetString("ErrHeading");

                                    string pre = Parent.Parent.GetString("ErrDateMin");
                                    string post = Parent.Parent.GetString("ErrDateToday");

                                    s = pre + post;

                                    MyMessageBox.Show
                                    (
                                         Form.ActiveForm,
                                         s,
                                         caption,
                                         MessageBoxButtons.OK,
                                         MessageBoxIcon.Warning,
                                         1.0f,
                                         Parent.Parent.GetElement()
                                    );

                                    bad = true;
                                }
                            }
                            break;
                    }

                    // The maximum is checked even after the minimum failed, so both warnings can
                    // appear for one entry.
                    switch (my_max_test)
                    {
                        case (int)my_template.MaxValueType.Value:
                            {
                                if (t > Max)
                                {
                                    string caption = Parent.Parent.GetString("ErrHeading");
                                    string match = Parent.Parent.GetString("ErrDateMax");

                                    MyMessageBox.Show
                                    (
                                         Form.ActiveForm,
                                         match + Max.ToString(my_mask, Parent.Parent.InfoDateTime),
                                         caption,
                                         MessageBoxButtons.OK,
                                         MessageBoxIcon.Warning,
                                         1.0f,
                                         Parent.Parent.GetElement()
                                    );

                                    bad = true;
                                }
                            }
                            break;

                        case (int)my_template.MaxValueType.Today:
                            {
                                if (t > DateTime.Today)
                                {
                                    string caption = Parent.Parent.GetString("ErrHeading");

                                    string pre = Parent.Parent.GetString("ErrDateMax");
                                    string post = Parent.Parent.GetString("ErrDateToday");

                                    s = pre + post;

                                    MyMessageBox.Show
                                    (
                                         Form.ActiveForm,
                                         s,
                                         caption,
                                         MessageBoxButtons.OK,
                                         MessageBoxIcon.Warning,
                                         1.0f,
                                         Parent.Parent.GetElement()
                                    );

                                    bad = true;
                                }
                            }
                            break;

                    }
                }

                // invoke the data change handler

                if (bad == false)
                {
                    // Commits the editor state. The Value setter clamps the date again, and an
                    // empty editor clears the field through the Valid setter.
                    Valid = !zi.NullValue;
                    if (Valid == true)
                    {
                        Value = zi.Value;
                    }

                    bool change = false;
                    // Same change rule as PropSet: a flip of validity, or a valid date differing
                    // from the snapshot taken when the editor opened.
                    if (Valid != undo.UndoValid)
                    {
                        change = true;
                    }
                    else if (Valid == true && Value != undo.UndoValue)
                    {
                        change = true;
                    }

                    if (change == true)
                    {
                        object o = Parent.Parent.DoScript
                                   (
                                        OnChange,
                                        "Change for data " + Name
                                   );

                        // A bool true result from OnChange rejects the entry. The snapshot is
                        // restored, and the editor stays open because bad is true.
                        if (o is bool && (bool)o == true)
                        {
                            bad = true;

                            Valid = undo.UndoValid;
                            if (Valid == true)
                            {
                                Value = undo.UndoValue;
                            }
                        }
                        else
                        {
                            Parent.Parent.Dirty = true;
                        }

                        // Runs after any change-script call, whether or not the script vetoed it.
                        Parent.Parent.Clean();
                    }
                }
            }

            // operation rejected or bad data value

            if (bad == false)
            {
                // Reached when the entry was accepted or the edit was cancelled, since cancel
                // leaves bad false. A cancelled edit therefore closes the editor and runs OnExit
                // without committing the typed value.
                InputHide(zi);
                Parent.Parent.DoScript
                (
                    OnExit,
                    "Exit for data " + Name
                );

                Parent.Parent.Clean();
            }

            return (bad);
        }

        // /////////////////////////////////////////////////////////////////////
        // set the font size at insert
        // /////////////////////////////////////////////////////////////////////

        protected override void Design()
        {
            // A fixed sample date is measured with the current mask, so the fitted size does not
            // depend on the field's value.
            DateTime temp = new DateTime(2000, 12, 31);

            string s = temp.ToString(my_mask, Parent.Parent.InfoDateTime);

            // SetFontSize's underflow result is ignored here. If even the minimum size does not
            // fit, font_size stays at font_size_min.
            SetFontSize(s);
        }

        // /////////////////////////////////////////////////////////////////////
        // set the supplied font size to fit the supplied string inside the
        // rectangle 
        // return false okay; true font_size underflow
        // reference font_name; input area
        // modify font_size
        // /////////////////////////////////////////////////////////////////////

        private bool SetFontSize(string t)
        {
            // Stays true until a size fits, and is returned true when the loop stops at the
            // minimum size without fitting.
            bool bad = true;

            // A 1×1 bitmap provides a Graphics object for text measurement without any visible
            // surface.
            Bitmap b = new Bitmap(1, 1);
            Graphics g = Graphics.FromImage(b);

            // Searches downward one point at a time from the largest allowed size, so the first
            // fit found is the largest that fits.
            font_size = font_size_max; ;
            do
            {
                // Points are converted to pixels at 96 per inch and enlarged by 5 percent as a
                // margin. Example: 10 points gives 13.33 pixels, times 1.05, about 14 pixels.
                float s = font_size * 96 / 72.0f;
                s = s * 1.05f;
                Font zf = new Font(font_name, s, GraphicsUnit.Pixel);

                Size z = g.MeasureString(t, zf, 0, StringFormat.GenericTypographic).ToSize();
                // The measured pixel size is converted back to 1/1440-inch units at 96 per inch
                // for comparison with Area. Example: 100 pixels wide gives 1500.
                int width = z.Width * 1440 / 96;
                int height = z.Height * 1440 / 96;

                zf.Dispose();

                if (width > Area.Width || height > Area.Height)
                {
                    // The minimum size is the floor. The loop leaves it there and reports failure
                    // instead of going below it.
                    if (font_size == font_size_min)
                    {
                        break;
                    }

                    --font_size;
                }
                else
                {
                    bad = false;
                }
            }
            while (bad == true);

            g.Dispose();
            b.Dispose();

            return (bad);
        }

        // /////////////////////////////////////////////////////////////////////
        // content can be modified by change and script
        // /////////////////////////////////////////////////////////////////////

        protected class InputTag
        {
            /// <summary>
            /// The validity and date from before the editor opened. UndoValue stays today for an
            /// empty field, so InputOff only compares it when the field is valid.
            /// </summary>
            public bool UndoValid;
            public DateTime UndoValue;

            public InputTag()
            {
                UndoValid = false;
                UndoValue = DateTime.Today;
            }
        }
    }
}
