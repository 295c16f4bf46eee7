/*
 * Holds one contact's name, company, job title, addresses, phone and fax numbers, email, web page
 * and an SNo value, all as plain strings. Each property reads or writes only its own backing
 * field, with no checks or conversion, so a value comes back exactly as it was stored.
 */
namespace PSTConverterWizard
{
  public class ContactsClass
  {
    /// <summary>
    /// Each address is a single string and is not split into street, city or postal parts.
    /// </summary>
    private string _BusinessAddress;
    private string _BusinessFaxNo;
    private string _BusinessPhoneNo;
    private string _Company;
    /// <summary>
    /// Email and WebPageAddress are stored as given, and nothing checks their format.
    /// </summary>
    private string _Email;
    private string _FullName;
    private string _HomeAddress;
    private string _HomePhoneNo;
    private string _JobTitle;
    private string _MobilePhoneNo;
    /// <summary>
    /// SNo is held as text like every other field, not as a number.
    /// </summary>
    private string _SNo;
    private string _WebPageAddress;

    /// <summary>
    /// The constructor sets nothing, so every property stays null until it is assigned.
    /// </summary>
    public ContactsClass()
    {
    }

    public string BusinessAddress
    {
      get
      {
        return this._BusinessAddress;
      }
      set
      {
        this._BusinessAddress = value;
      }
    }

    public string BusinessFaxNo
    {
      get
      {
        return this._BusinessFaxNo;
      }
      set
      {
        this._BusinessFaxNo = value;
      }
    }

    public string BusinessPhoneNo
    {
      get
      {
        return this._BusinessPhoneNo;
      }
      set
      {
        this._BusinessPhoneNo = value;
      }
    }

    public string Company
    {
      get
      {
        return this._Company;
      }
      set
      {
        this._Company = value;
      }
    }

    public string Email
    {
      get
      {
        return this._Email;
      }
      set
      {
        this._Email = value;
      }
    }

    public string FullName
    {
      get
      {
        return this._FullName;
      }
      set
      {
        this._FullName = value;
      }
    }

    public string HomeAddress
    {
      get
      {
        return this._HomeAddress;
      }
      set
      {
        this._HomeAddress = value;
      }
    }

    public string HomePhoneNo
    {
      get
      {
        return this._HomePhoneNo;
      }
      set
      {
        this._HomePhoneNo = value;
      }
    }

    public string JobTitle
    {
      get
      {
        return this._JobTitle;
      }
      set
      {
        this._JobTitle = value;
      }
    }

    public string MobilePhoneNo
    {
      get
      {
        return this._MobilePhoneNo;
      }
      set
      {
        this._MobilePhoneNo = value;
      }
    }

    public string SNo
    {
      get
      {
        return this._SNo;
      }
      set
      {
        this._SNo = value;
      }
    }

    public string WebPageAddress
    {
      get
      {
        return this._WebPageAddress;
      }
      set
      {
        this._WebPageAddress = value;
      }
    }
  }
}
