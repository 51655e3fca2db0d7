// Stand-in for the engine's menu command ids that the managed parts send to HandleMenuEvent.
namespace QuickenInteropNS
{
    public enum EnumQWMenu
    {
        QMENU_HELP = 57664
    }
}
