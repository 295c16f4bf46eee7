/*
 * Pairs a folder name with a Parent string. The link to the parent is only text, so nothing checks
 * that the named parent exists.
 */
namespace PSTConverterWizard
{
  public class FolderInfoClass
  {
    private string _FolderName;
    private string _Parent;

    public FolderInfoClass()
    {
    }

    public string FolderName
    {
      get
      {
        return this._FolderName;
      }
      set
      {
        this._FolderName = value;
      }
    }

    public string Parent
    {
      get
      {
        return this._Parent;
      }
      set
      {
        this._Parent = value;
      }
    }
  }
}
