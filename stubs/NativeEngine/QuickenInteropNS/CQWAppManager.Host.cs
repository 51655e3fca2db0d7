// Stand-in for the engine calls of the host control (QuickentHostControl): the stand-in has no
// native menus and no embedded browser; it keeps the menu commands it is sent.
namespace QuickenInteropNS
{
    public partial class CQWAppManager
    {
        internal bool idlePumpStarted;

        public int LastMenuEvent { get; private set; }

        public bool GetManagedIdlePumpState()
        {
            return idlePumpStarted;
        }

        public void DoMessageLoop()
        {
        }

        public bool GetIsMenuOpened()
        {
            return false;
        }

        public bool GetIsRegEditMenuOpened()
        {
            return false;
        }

        public void HandleMenuEvent(int menuId)
        {
            LastMenuEvent = menuId;
        }
    }
}
