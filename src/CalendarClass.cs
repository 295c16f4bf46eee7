/*
 * Holds one calendar item's sender name, serial, subject, start date and end date as plain
 * strings. It does no parsing and no validation.
 */
namespace PSTConverterWizard
{
  public class CalendarClass
  {
    private string _SenderName;
    private string _Serial;
    private string _Subject;
    /// <summary>
    /// Dates are kept as text exactly as set. Nothing here checks their format, or that the end
    /// date comes after the start date.
    /// </summary>
    private string _StartingDate;
    private string _EndingDate;

    public CalendarClass()
    {
    }

    public string SenderName
    {
      get
      {
        return this._SenderName;
      }
      set
      {
        this._SenderName = value;
      }
    }

    public string Serial
    {
      get
      {
        return this._Serial;
      }
      set
      {
        this._Serial = value;
      }
    }

    public string Subject
    {
      get
      {
        return this._Subject;
      }
      set
      {
        this._Subject = value;
      }
    }

    public string StartingDate
    {
      get
      {
        return this._StartingDate;
      }
      set
      {
        this._StartingDate = value;
      }
    }

    public string EndingDate
    {
      get
      {
        return this._EndingDate;
      }
      set
      {
        this._EndingDate = value;
      }
    }
  }
}
