// Stand-in for the SeneaL mod: a BepInEx plugin whose food stats read an item's health, stamina
// and eitr from its shared data.
using System.Runtime.CompilerServices;
using BepInEx;

namespace SeneaL
{
    [BepInPlugin("com.sampleauthor.seneal", "SeneaL", "1.0.0")]
    public class SeneaLPlugin : BaseUnityPlugin
    {
    }

    public static class FoodStats
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetHealth(ItemDrop.ItemData item) { return item.m_shared.m_food; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetStamina(ItemDrop.ItemData item) { return item.m_shared.m_foodStamina; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetEitr(ItemDrop.ItemData item) { return item.m_shared.m_foodEitr; }
    }
}
