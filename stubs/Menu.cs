// Stand-in for the game's options menu: the option interface that a mod registers, its
// settings, and the menu elements that Options.cs lays out. The game's renderer is not
// rebuilt: an element keeps what it was given, and the start prints it.
using System.Collections.Generic;
using Menu.Remix.MixedUI;
using UnityEngine;

public class OptionInterface
{
    public readonly ConfigHolder config = new ConfigHolder();
    public OpTab[] Tabs;

    // The menu calls this when it opens the mod's page.
    public virtual void Initialize()
    {
    }

    public class ConfigHolder
    {
        /// <summary>
        /// Here the setting starts at its default and is neither kept nor loaded, whereas the
        /// game's holder keeps each bound setting so its saved value can be read and written.
        /// </summary>
        public Configurable<T> Bind<T>(string key, T defaultValue, ConfigurableInfo info)
        {
            return new Configurable<T>(key, defaultValue, info);
        }
    }
}

public class Configurable<T>
{
    public readonly string key;
    public readonly ConfigurableInfo info;

    public T Value { get; set; }

    public Configurable(string key, T defaultValue, ConfigurableInfo info)
    {
        this.key = key;
        this.info = info;
        Value = defaultValue;
    }
}

public class ConfigurableInfo
{
    public readonly string description;
    public readonly object[] Tags;

    /// <summary>
    /// acceptable is ignored here, while the game keeps it as the range that a value must fall in.
    /// </summary>
    public ConfigurableInfo(string description, object acceptable = null, string defaultValueInfo = "", params object[] tags)
    {
        this.description = description;
        Tags = tags;
    }
}

public static class MachineConnector
{
    private static readonly Dictionary<string, OptionInterface> registered = new Dictionary<string, OptionInterface>();

    public static void SetRegisteredOI(string modID, OptionInterface oi)
    {
        registered[modID] = oi;
    }

    // The menu opens a mod's page from the interface registered under its id.
    public static OptionInterface GetRegisteredOI(string modID)
    {
        return registered[modID];
    }
}

public enum FLabelAlignment
{
    Left,
    Center,
    Right
}

namespace Menu.Remix.MixedUI
{
    public class OpTab
    {
        public readonly string name;
        public readonly List<UIelement> items = new List<UIelement>();

        public OpTab(OptionInterface owner, string name)
        {
            this.name = name;
        }

        public void AddItems(params UIelement[] elements)
        {
            items.AddRange(elements);
        }
    }

    public class UIelement
    {
        public Vector2 pos;
        public Vector2 size;
        public string description;

        protected UIelement(Vector2 pos, Vector2 size)
        {
            this.pos = pos;
            this.size = size;
        }
    }

    public class OpLabel : UIelement
    {
        public enum LabelVAlignment
        {
            Center
        }

        public readonly string text;
        public FLabelAlignment alignment;
        public LabelVAlignment verticalAlignment;
        public bool autoWrap;

        public OpLabel(Vector2 pos, Vector2 size, string text, FLabelAlignment alignment = FLabelAlignment.Center, bool bigText = false) : base(pos, size)
        {
            this.text = text;
            this.alignment = alignment;
        }
    }

    public class OpCheckBox : UIelement
    {
        public readonly Configurable<bool> configurable;

        public OpCheckBox(Configurable<bool> configurable, Vector2 pos) : base(pos, new Vector2())
        {
            this.configurable = configurable;
        }
    }

    public class OpRect : UIelement
    {
        public OpRect(Vector2 pos, Vector2 size, float alpha) : base(pos, size)
        {
        }
    }

    public class OpKeyBinder : UIelement
    {
        public enum BindController
        {
            AnyController
        }

        /// <summary>
        /// The setting is dropped here, as it is in the dragger, combo box and slider below, while
        /// the game's elements read and write theirs.
        /// </summary>
        public OpKeyBinder(Configurable<KeyCode> configurable, Vector2 pos, Vector2 size, bool collisionCheck, BindController controller) : base(pos, size)
        {
        }
    }

    public class OpDragger : UIelement
    {
        public OpDragger(Configurable<int> configurable, Vector2 pos) : base(pos, new Vector2())
        {
        }
    }

    public class OpComboBox : UIelement
    {
        public bool allowEmpty;

        public OpComboBox(Configurable<string> configurable, Vector2 pos, float width, List<ListItem> list) : base(pos, new Vector2(width, 0))
        {
        }
    }

    public class OpSlider : UIelement
    {
        public OpSlider(Configurable<int> configurable, Vector2 pos, int length) : base(pos, new Vector2(length, 0))
        {
        }
    }

    public class ListItem
    {
    }
}
