/*
 * Describes one tab by name, with PushBack and PushNext event handlers. The parameterless
 * constructor leaves the name empty and both handlers null.
 */
using System;

namespace WebPage
{
    public class TabItem
    {
        public string Name;

        public EventHandler PushBack;
        public EventHandler PushNext;

        public TabItem()
        {
            Name = String.Empty;
            PushBack = null;
            PushNext = null;
        }
        public TabItem(string Name, EventHandler PushBack, EventHandler PushNext)
        {
            this.Name = Name;
            this.PushBack = PushBack;
            this.PushNext = PushNext;
        }
    }
}
