namespace I4Framework.ViewModel
{
    /// <summary>The data context a window or control of a part sets on itself: the element it belongs to and the kind of object it is.</summary>
    public class UserControlViewModel
    {
        public object parent;
        public int objectType;
    }
}
