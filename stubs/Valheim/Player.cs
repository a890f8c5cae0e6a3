// Stand-in for the game's characters and messages: Humanoid, Player with its eaten foods, and
// MessageHud, which keeps the last message shown.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Humanoid.Message forwards to MessageHud, which only stores the localized text. EatFood here
/// always succeeds and replaces an earlier entry, without the game's checks on what can be eaten.
/// </summary>
public class Humanoid : MonoBehaviour
{
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }
}

public class Player : Humanoid
{
    private readonly List<Food> m_foods = new List<Food>();

    public class Food
    {
        public string m_name;
        public ItemDrop.ItemData m_item;
        public float m_time;
        public float m_health;
        public float m_stamina;
        public float m_eitr;
    }

    // Eating a food again replaces its entry.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EatFood(ItemDrop.ItemData item)
    {
        string name = item.m_dropPrefab.name;
        m_foods.RemoveAll(f => f.m_name == name);
        m_foods.Add(new Food
        {
            m_name = name,
            m_item = item,
            m_time = item.m_shared.m_foodBurnTime,
            m_health = item.m_shared.m_food,
            m_stamina = item.m_shared.m_foodStamina,
            m_eitr = item.m_shared.m_foodEitr,
        });
        return true;
    }

    public List<Food> GetFoods() { return m_foods; }
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance = new MessageHud();
    public string m_lastMessage;

    public void ShowMessage(MessageHud.MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        m_lastMessage = Localization.instance.Localize(text);
    }
}
