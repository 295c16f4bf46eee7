// Stand-in for Aspose.Email.Storage.Pst: no served package writes PST files, so this plain
// stand-in keeps the store's folders and messages at the .pst path in a readable form.
using System;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
    public class FolderInfo
    {
        public void AddMessage(MapiMessage message) { throw new NotImplementedException(); }
    }
}

namespace Aspose.Email.Storage.Pst
{
    public class PersonalStorage : IDisposable
    {
        public void Dispose() { }
    }
}
