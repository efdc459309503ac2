using System;
using System.Collections;
using Library;
namespace EIACalc
{
public partial class EIACalc : ProdCalc
{
private void HistoryGainAverage(ArrayList the_history, int i, DateTime date_roof, DateTime date_floor, ArrayList dates, int reach, ref decimal start, ref decimal stop, ref decimal average)
    {
    start = 0;
    stop = 0;
    average = 0;
    if(dates.Count > 1)
    {
    /*********************/
    /*** Find Averages ***/
    /*********************/
    //for averages, set the start at the index if there are 2 or more
    //an FLCI counts as 1
    //Thus, 2 but also 0 & 1 are a floor value.

//GFT to workable dates
int diff2 = 0;
int ro_year = date_roof.Year;
int fl_year = date_floor.Year;
//Pull the floor up if needed
int th_year = ((HistoryValue) the_history[0]).the_date.Year;
if(fl_year < th_year + 1)
	{
	int fi_year = ((DateTime) dates[0]).Year;
	int dif_a = fi_year - fl_year;
	int year_d = Math.Max(1, ro_year - th_year);
	int rem_a = dif_a % year_d;
	int new_fl = th_year + 1 + rem_a;
	diff2 = new_fl - fi_year;
	}
ArrayList new_dates1 = new ArrayList();
foreach(DateTime d in dates)
	{
	new_dates1.Add(d.AddYears(diff2));
	}

//get right history valuse based on dates here
ArrayList closes = new ArrayList();
int i1 = 0;
DateTime date_start = (DateTime) new_dates1[i1];
do {
	DateTime date_value = ((HistoryValue) the_history[i]).the_date;
	if(date_value < date_start && i < the_history.Count - 1)
		{
		//too early
		i = i + 1;
		}
	else if(date_value <= date_start.AddDays(reach))
		{
		//this is it!
		decimal close = ((HistoryValue) the_history[i]).the_close;
		closes.Add(close);

		TheDebug.AppendText("      " + date_start.ToString("MM/dd/yyyy") + " =");
		TheDebug.AppendNumber(12, close, 2);
		TheDebug.EndOfLine();

		i1 = i1 + 1;
		if(i1 == dates.Count)
			{
			break;
			}
		else
			{
			date_start = (DateTime) new_dates1[i1];
			}
		}
	else
		{
		//first get prior value to use
		decimal close = 0;
		int i2 = i - 1;
		if(i2 >= 0)
			{
			close = ((HistoryValue) the_history[i2]).the_close;
			}

		//add that
		closes.Add(close);

		TheDebug.AppendText("      " + date_start.ToString("MM/dd/yyyy") + " =");
		TheDebug.AppendNumber(12, close, 2);
		TheDebug.EndOfLine();

		//next value
		i1 = i1 + 1;
		if(i1 == dates.Count)
			{
			//ok we're done, I think
			break;
			}
		else
			{
			date_start = (DateTime) new_dates1[i1];
			}
		}

	} while(true);

start = (decimal) closes[0];
stop = (decimal) closes[dates.Count - 1];

for(int i2 = 0; i2 < dates.Count; i2++)
	{
	if(i2 != 0)
		average += (decimal) closes[i2];
	}
average = RateRound(average / (dates.Count - 1));

TheDebug.AppendText("  Start =");
TheDebug.AppendNumber(12, start, 2);
TheDebug.AppendText(", Stop =");
TheDebug.AppendNumber(12, stop, 2);
TheDebug.AppendText(", Average =");
TheDebug.AppendNumber(12, average, 2);
TheDebug.EndOfLine();

TheDebug.EndOfLine();
    }
    }

private decimal HistoryGainSum(ArrayList the_history, int i, DateTime date_roof, DateTime date_floor, ArrayList dates, int reach, decimal r_base, decimal r_cap)
    {
    decimal change = 0;
    if(dates.Count > 1)
        {
        /*************************/
        /*** Find Gain Percent ***/
        /*************************/
        //set the start at the index if there are 2 or more
        //an IL/GL counts as 1
        //Thus, 2 includes 0 & 1
        /*****/
        //GFT to workable dates
        int diff2 = 0;
        int ro_year = date_roof.Year;
        int fl_year = date_floor.Year;
        int th_year = ((HistoryValue) the_history[0]).the_date.Year;
        if(fl_year < th_year)
            {
            int fi_year = ((DateTime) dates[0]).Year;
            int dif_a = fi_year - fl_year;
            int year_d = ro_year - th_year + 1;
            int rem_a = dif_a % year_d;
            int new_fl = th_year + rem_a;
            diff2 = new_fl - fi_year;
            }
        ArrayList new_dates1 = new ArrayList();
        foreach(DateTime d in dates)
            {
            new_dates1.Add(d.AddYears(diff2));
            }
        //get right history valuse based on dates here
        ArrayList closes = new ArrayList();
        int i1 = 0;
        DateTime date_start = (DateTime) new_dates1[i1];
        do {
            DateTime date_value = ((HistoryValue) the_history[i]).the_date;
            if(date_value < date_start && i < the_history.Count - 1)
                {
                //too early
                i = i + 1;
                }
            else if(date_value <= date_start.AddDays(reach))
                {
                //this is it!
                decimal close = ((HistoryValue) the_history[i]).the_close;
                closes.Add(close);

                TheDebug.AppendText("      " + date_start.ToString("MM/dd/yyyy") + " =");
                TheDebug.AppendNumber(12, close, 2);
                TheDebug.EndOfLine();

                i1 = i1 + 1;
                if(i1 == dates.Count)
                    {
                    //ok we have them all
                    break;
                    }
                else
                    {
                    date_start = (DateTime) new_dates1[i1];
                    }
                }
            else
                {
                //first get prior value to use
                decimal close = 0;
                int i2 = i - 1;
                if(i2 >= 0)
                    {
                    close = ((HistoryValue) the_history[i2]).the_close;
                    }

                //add that
                closes.Add(close);

                TheDebug.AppendText("      " + date_start.ToString("MM/dd/yyyy") + " =");
                TheDebug.AppendNumber(12, close, 2);
                TheDebug.EndOfLine();

                //next value
                i1 = i1 + 1;
                if(i1 == dates.Count)
                    {
                    //ok we're done, I think
                    break;
                    }
                else
                    {
                    date_start = (DateTime) new_dates1[i1];
                    }
                }

            } while(true);

        for(int i2 = 0; i2 < dates.Count; i2++)
            {
            if(i2 > 0)
                {
                decimal val1 = (decimal) closes[i2 - 1];
                decimal val2 = (decimal) closes[i2];

                decimal closegain = val1 == 0 ? 0 : (val2/val1 - 1) * 100;
                //here is where we round
                closegain = closegain < 0 ? RoundUp(closegain, 4) : RoundDown(closegain, 4);

                //Now check the cap & floor
                //These have been based and approved as percents
                //Also here as percents
                if(r_base != -1)
                    {
                    if(closegain < r_base) closegain = r_base;
                    }
                if(r_cap != -1)
                    {
                    if(closegain > r_cap) closegain = r_cap;
                    }

                change += closegain;
                }
            }

        TheDebug.AppendText("  Sum =");
        TheDebug.AppendNumber(12, change, 2);
        TheDebug.EndOfLine();
        TheDebug.EndOfLine();
        }

    change = change < 0 ? RoundUp(change, 2) : RoundDown(change, 2);
    return change;
    }
}
}
