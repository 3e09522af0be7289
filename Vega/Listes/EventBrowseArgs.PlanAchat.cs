using System;

namespace Listes
{
    public partial class EventBrowseArgs : EventArgs
    {
    }
}
