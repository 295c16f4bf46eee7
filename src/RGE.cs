using System.IO;
using PstReader;

namespace PSTConverterWizard
{
    public enum OPIMType
    {
        MBox
    }

    public static class RGE
    {
        // Starts an empty store of the given type at path; the run appends its messages to it.
        public static void WriteOPIM(string path, OPIMType type)
        {
            // Other types write nothing; an existing file of that name is cut to zero bytes.
            if (type == OPIMType.MBox)
                File.WriteAllBytes(path + ResourceStrings.GetString(30834), new byte[0]);
        }
    }
}
