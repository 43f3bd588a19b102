/*
 * Builds the mod's Remix options page and holds the four boolean settings the game hooks read. The
 * constructor binds each setting to the config, and the static instance creates them when the
 * class is first used. Initialize lays out a single tab. Each Add* method queues a control into
 * parallel lists, and the matching Draw* method places the queued controls and clears the lists.
 * Placement is driven by a shared cursor, pos, which moves down the page, and by marginX, which
 * holds the left and right edges. AddBox and DrawBox must be paired, because AddBox indents the
 * margins and records a top edge that DrawBox later consumes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Menu.Remix.MixedUI;

namespace opArtificer
{
    public class Options : OptionInterface
    {
        /// <summary>
        /// Base layout unit. It sets the height of one line step, the inset of a box on each side,
        /// and the gaps between columns.
        /// </summary>
        private readonly float spacing = 20;
        private readonly float fontHeight = 20;
        /// <summary>
        /// Number of checkbox columns per row in DrawCheckBoxes. With 2, the controls wrap to a new
        /// row after every second checkbox.
        /// </summary>
        private readonly int numberOfCheckboxes = 2;
        /// <summary>
        /// Vertical space taken by each checkbox row, and the horizontal room kept before the
        /// checkbox's label.
        /// </summary>
        private readonly float checkBoxSize = 60;
        /// <summary>
        /// Number of dragger columns per row in DrawDraggers, used the same way numberOfCheckboxes
        /// is used for checkboxes.
        /// </summary>
        private readonly int numberOfDraggers = 0;
        private readonly float draggerSize = 60;

        /// <summary>
        /// Not a point: x is the current left edge and y the current right edge of the usable area.
        /// </summary>
        private Vector2 marginX = new Vector2();
        /// <summary>
        /// Layout cursor. pos.y only moves down the page as rows are added, and pos.x walks across
        /// a row.
        /// </summary>
        private Vector2 pos = new Vector2();
        /// <summary>
        /// Stack holding the top y of each open box. AddBox pushes onto it and DrawBox pops from
        /// it.
        /// </summary>
        private readonly List<float> boxEndPositions = new List<float>();
        /// <summary>
        /// The checkbox configurables and their labels are parallel lists that must stay the same
        /// length and share indexes.
        /// </summary>
        private readonly List<Configurable<bool>> checkBoxConfigurables = new List<Configurable<bool>>();
        private readonly List<OpLabel> checkBoxesTextLabels = new List<OpLabel>();
        private readonly List<Configurable<string>> comboBoxConfigurables = new List<Configurable<string>>();
        private readonly List<List<ListItem>> comboBoxLists = new List<List<ListItem>>();
        private readonly List<bool> comboBoxAllowEmpty = new List<bool>();
        private readonly List<OpLabel> comboBoxesTextLabels = new List<OpLabel>();
        private readonly List<Configurable<int>> sliderConfigurables = new List<Configurable<int>>();
        private readonly List<string> sliderMainTextLabels = new List<string>();
        private readonly List<OpLabel> sliderTextLabelsLeft = new List<OpLabel>();
        private readonly List<OpLabel> sliderTextLabelsRight = new List<OpLabel>();
        private readonly List<Configurable<int>> draggerIntConfigurables = new List<Configurable<int>>();
        private readonly List<OpLabel> draggerIntTextLabels = new List<OpLabel>();
        private readonly List<OpLabel> textLabels = new List<OpLabel>();

        /// <summary>
        /// Binds each setting with a default of true. The first tag must be a string, because
        /// Initialize casts it and uses it as the checkbox label. The description becomes the
        /// control's tooltip text.
        /// </summary>
        public Options() : base()
        {
            makeSingularity = config.Bind("makeSingularity", defaultValue: true, // key, default value
               new ConfigurableInfo("Convert all spears and rubbish into singularity bombs.", null,
               defaultValueInfo: "",
               tags: new object[] { "Nuke Convert" }
               ));

            immuneSingularity = config.Bind("immuneSingularity", defaultValue: true, // key, default value
               new ConfigurableInfo("Be immune to death from singularity bombs.", null,
               defaultValueInfo: "",
               tags: new object[] { "Nuke Immunity" }
               ));

            infiniteBlasts = config.Bind("infiniteBlasts", defaultValue: true, // key, default value
               new ConfigurableInfo("Infinite blasts (jump and stun).", null,
               defaultValueInfo: "",
               tags: new object[] { "Infinite Blasts" }
               ));

            stunDamage = config.Bind("stunDamage", defaultValue: true, // key, default value
               new ConfigurableInfo("Make stun deal 2 damage.", null,
               defaultValueInfo: "",
               tags: new object[] { "Stun Damage" }
               ));
        }

        /// <summary>
        /// Creating this instance runs the constructor, which assigns the four static configurables
        /// below. They stay null until the class is first touched.
        /// </summary>
        public static Options instance = new Options();

        public static Configurable<bool> makeSingularity;
        public static Configurable<bool> immuneSingularity;
        public static Configurable<bool> infiniteBlasts;
        public static Configurable<bool> stunDamage;

        private const int NUMBER_OF_TABS = 1;

        /// <summary>
        /// Builds the page in a fixed order: AddTab writes the header and opens a box, the
        /// checkboxes are queued and then drawn inside it, and DrawBox closes the box. The cursor
        /// starts at y 600 and reaches 470 after the header. After two rows of checkboxes it is at
        /// 330.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Sized by NUMBER_OF_TABS, so every AddTab call must keep tabIndex below that count.
            Tabs = new OpTab[NUMBER_OF_TABS];

            // Settings

            int tabIndex = -1;

            AddTab(ref tabIndex, "General");

            AddCheckBox(makeSingularity, (string)makeSingularity.info.Tags[0]);
            AddCheckBox(immuneSingularity, (string)immuneSingularity.info.Tags[0]);
            AddCheckBox(infiniteBlasts, (string)infiniteBlasts.info.Tags[0]);
            AddCheckBox(stunDamage, (string)stunDamage.info.Tags[0]);
            // Only draws if the two queues match in length. Four checkboxes in 2 columns fill two
            // rows.
            DrawCheckBoxes(ref Tabs[tabIndex]);

            // Leaves 100 units of space below the last row before the box is closed.
            AddNewLine(5);
            DrawBox(ref Tabs[tabIndex]);
        }

        /// <summary>
        /// Advances tabIndex, creates the tab, resets the cursor, then writes the header. Trace:
        /// the line step brings y to 580, the big title lowers it by 40 to 540, the half line
        /// brings it to 530, and the version row lowers it by 20 to 510. The final line step gives
        /// 490, which AddBox records as the box's top.
        /// </summary>
        private void AddTab(ref int tabIndex, string tabName)
        {
            tabIndex++;
            Tabs[tabIndex] = new OpTab(this, tabName);
            InitializeMarginAndPos();

            AddNewLine();
            AddTextLabel(Plugin.MOD_NAME, bigText: true);
            DrawTextLabels(ref Tabs[tabIndex]);

            AddNewLine(0.5f);
            // The version and author labels share one row. Only the first label of a row lowers
            // pos.y, and DrawTextLabels gives each label half the width.
            AddTextLabel("Version " + Plugin.VERSION, alignment: FLabelAlignment.Left);
            AddTextLabel("by " + Plugin.AUTHOR, alignment: FLabelAlignment.Right);
            DrawTextLabels(ref Tabs[tabIndex]);

            AddNewLine();
            // Opened after the header so the controls that follow are inset by spacing on both
            // sides.
            AddBox();
        }

        private void InitializeMarginAndPos()
        {
            // Gives a usable width of 500 between x 50 and x 550, starting at y 600.
            marginX = new Vector2(50, 550);
            pos = new Vector2(50, 600);
        }

        /// <summary>
        /// Returns x to the left margin and moves down by spacing times the modifier. For example,
        /// 0.5 moves down 10 and 5 moves down 100.
        /// </summary>
        private void AddNewLine(float spacingModifier = 1)
        {
            pos.x = marginX.x;
            pos.y -= spacingModifier * spacing;
        }

        /// <summary>
        /// Narrows the margins by spacing on each side, for example from 50..550 to 70..530. It
        /// then records the current y as the box's top and steps down one line.
        /// </summary>
        private void AddBox()
        {
            marginX += new Vector2(spacing, -spacing);

            boxEndPositions.Add(pos.y);
            AddNewLine();
        }

        /// <summary>
        /// Undoes AddBox's inset, steps down one line, and draws a rectangle from there up to the
        /// most recently recorded top. In Initialize this gives a rectangle at (50, 210) that is
        /// 500 wide and 490 - 210 = 280 tall. Calling it without a matching AddBox fails on the
        /// empty stack.
        /// </summary>
        private void DrawBox(ref OpTab tab)
        {
            marginX += new Vector2(-spacing, spacing);
            AddNewLine();
            float width = marginX.y - marginX.x;
            int lastIndex = boxEndPositions.Count - 1;
            tab.AddItems(new OpRect(pos, new Vector2(width, boxEndPositions[lastIndex] - pos.y), 0.3f));
            boxEndPositions.RemoveAt(lastIndex);
        }

        /// <summary>
        /// Unlike the other Draw methods, this uses fixed x positions (the label at 115, the binder
        /// at 235) rather than the margins. It then moves down two lines.
        /// </summary>
        private void DrawKeybinders(Configurable<KeyCode> configurable, ref OpTab tab)
        {
            string labelText = (string)configurable.info.Tags[0];
            tab.AddItems(new OpLabel(new Vector2(115, pos.y), new Vector2(100, 34), labelText)
            {
                alignment = FLabelAlignment.Right,
                verticalAlignment = OpLabel.LabelVAlignment.Center,
                description = configurable.info?.description
            },
            new OpKeyBinder(configurable, new Vector2(235, pos.y), new Vector2(146, 30), false,
                OpKeyBinder.BindController.AnyController)
            );
            AddNewLine(2);
        }

        /// <summary>
        /// Queues a dragger and its label for DrawDraggers, in the same parallel-list pattern as
        /// AddCheckBox.
        /// </summary>
        private void AddDragger(Configurable<int> configurable, string text)
        {
            draggerIntConfigurables.Add(configurable);
            draggerIntTextLabels.Add(new OpLabel(new Vector2(), new Vector2(), text, FLabelAlignment.Left));
        }

        /// <summary>
        /// Horizontal room taken by a dragger before its label: the control size plus a quarter
        /// spacing.
        /// </summary>
        private float DraggerWithSpacing => draggerSize + .25f * spacing;

        /// <summary>
        /// Lays out queued draggers in rows of numberOfDraggers columns, using the same stepping as
        /// DrawCheckBoxes.
        /// </summary>
        private void DrawDraggers(ref OpTab tab)
        {
            if (draggerIntConfigurables.Count != draggerIntTextLabels.Count) return;
            float totalWidth = (marginX.y - marginX.x);
            float draggerWidth = (totalWidth - (numberOfDraggers - 1) * .5f * spacing) / numberOfDraggers;
            pos.y -= draggerSize;
            float x = pos.x;
            for (int i = 0; i < draggerIntConfigurables.Count; i++)
            {
                Configurable<int> configurable = draggerIntConfigurables[i];
                OpDragger opDragger = new OpDragger(configurable, new Vector2(x, pos.y))
                {
                    description = configurable.info?.description ?? ""
                };
                tab.AddItems(opDragger);
                x += DraggerWithSpacing;
                var label = draggerIntTextLabels[i];
                label.pos = new Vector2(x, pos.y + 2);
                label.size = new Vector2(draggerWidth - DraggerWithSpacing, fontHeight);
                tab.AddItems(label);
                if (i < draggerIntConfigurables.Count - 1)
                {
                    if ((i + 1) % numberOfDraggers == 0)
                    {
                        AddNewLine();
                        pos.y -= draggerSize;
                        x = pos.x;
                    }
                    else
                    {
                        x += draggerWidth - DraggerWithSpacing + .5f * spacing;
                    }
                }
            }
            draggerIntConfigurables.Clear();
            draggerIntTextLabels.Clear();
        }

        /// <summary>
        /// Queues only. Nothing appears until DrawCheckBoxes runs, which positions and sizes the
        /// label.
        /// </summary>
        private void AddCheckBox(Configurable<bool> configurable, string text)
        {
            checkBoxConfigurables.Add(configurable);
            checkBoxesTextLabels.Add(new OpLabel(new Vector2(), new Vector2(), text, FLabelAlignment.Left));
        }

        /// <summary>
        /// With the current sizes this is 60 + 5 = 65.
        /// </summary>
        private float CheckBoxWithSpacing => checkBoxSize + .25f * spacing;

        /// <summary>
        /// Splits the width into columns separated by half a spacing. With margins 70..530 and 2
        /// columns, each column is (460 - 10) / 2 = 225 wide. The checkboxes sit at x 70 and 305,
        /// each label starts 65 to the right and is 160 wide, and the row drops 60 before the first
        /// checkbox.
        /// </summary>
        private void DrawCheckBoxes(ref OpTab tab)
        {
            // A length mismatch returns without drawing and without clearing the queues.
            if (checkBoxConfigurables.Count != checkBoxesTextLabels.Count) return;
            float totalWidth = (marginX.y - marginX.x);
            float checkBoxWidth = (totalWidth - (numberOfCheckboxes - 1) * .5f * spacing) / numberOfCheckboxes;
            pos.y -= checkBoxSize;
            float x = pos.x;
            for (int i = 0; i < checkBoxConfigurables.Count; i++)
            {
                Configurable<bool> configurable = checkBoxConfigurables[i];
                OpCheckBox opCheckBox = new OpCheckBox(configurable, new Vector2(x, pos.y))
                {
                    description = configurable.info?.description ?? ""
                };
                tab.AddItems(opCheckBox);
                x += CheckBoxWithSpacing;
                var label = checkBoxesTextLabels[i];
                label.pos = new Vector2(x, pos.y + 2);
                label.size = new Vector2(checkBoxWidth - CheckBoxWithSpacing, fontHeight);
                tab.AddItems(label);
                if (i < checkBoxConfigurables.Count - 1)
                {
                    if ((i + 1) % numberOfCheckboxes == 0)
                    {
                        AddNewLine();
                        pos.y -= checkBoxSize;
                        x = pos.x;
                    }
                    else
                    {
                        // Moves to the next column: the rest of the current column (225 - 65 =
                        // 160) plus a 10 gap.
                        x += checkBoxWidth - CheckBoxWithSpacing + .5f * spacing;
                    }
                }
            }
            checkBoxConfigurables.Clear();
            checkBoxesTextLabels.Clear();
        }

        /// <summary>
        /// The label starts with zero width and fontHeight height. DrawComboBoxes widens it when
        /// placing it.
        /// </summary>
        private void AddComboBox(Configurable<string> configurable, List<ListItem> list, string text, bool allowEmpty = false)
        {
            var labelText = new OpLabel(new Vector2(), new Vector2(0f, fontHeight), text, alignment: FLabelAlignment.Center);
            comboBoxesTextLabels.Add(labelText);

            comboBoxConfigurables.Add(configurable);
            comboBoxLists.Add(list);
            comboBoxAllowEmpty.Add(allowEmpty);
        }

        /// <summary>
        /// Each combo box gets its own row, 1.25 lines down. The row is indented by 10% of the
        /// width, a label fills the next 40%, and the combo box takes the 40% after that.
        /// </summary>
        private void DrawComboBoxes(ref OpTab tab)
        {
            if (comboBoxConfigurables.Count != comboBoxesTextLabels.Count) return;
            if (comboBoxConfigurables.Count != comboBoxLists.Count) return;
            if (comboBoxConfigurables.Count != comboBoxAllowEmpty.Count) return;
            var segmentWidth = (marginX.y - marginX.x) * 0.1f;
            float totalWidth = (marginX.y - marginX.x) * 0.4f;
            for (int i = 0; i < comboBoxConfigurables.Count; i++)
            {
                AddNewLine(1.25f);
                pos.x += segmentWidth;
                var label = comboBoxesTextLabels[i];
                label.pos = pos;
                // Adds to the zero-width starting size, so the label ends up totalWidth wide and
                // fontHeight + 2 tall.
                label.size += new Vector2(totalWidth, 2);
                pos.x += totalWidth;
                var configurable = comboBoxConfigurables[i];
                var comboBox = new OpComboBox(configurable, this.pos, totalWidth, comboBoxLists[i])
                {
                    allowEmpty = comboBoxAllowEmpty[i],
                    description = configurable.info?.description ?? ""
                };
                tab.AddItems(label, comboBox);

                if (i < comboBoxConfigurables.Count - 1)
                {
                    AddNewLine();
                    pos.x = marginX.x;
                }
            }
            comboBoxesTextLabels.Clear();
            comboBoxConfigurables.Clear();
            comboBoxLists.Clear();
            comboBoxAllowEmpty.Clear();
        }

        /// <summary>
        /// The left and right texts are aligned toward the slider, Right and Left respectively, so
        /// they sit against its ends.
        /// </summary>
        private void AddSlider(Configurable<int> configurable, string text, string sliderTextLeft = "", string sliderTextRight = "")
        {
            sliderConfigurables.Add(configurable);
            sliderMainTextLabels.Add(text);
            sliderTextLabelsLeft.Add(new OpLabel(new Vector2(), new Vector2(), sliderTextLeft, FLabelAlignment.Right));
            sliderTextLabelsRight.Add(new OpLabel(new Vector2(), new Vector2(), sliderTextRight, FLabelAlignment.Left));
        }

        /// <summary>
        /// Uses labels of 20% of the width on each side and centers the slider. With margins
        /// 50..550, the slider is 500 - 200 - 20 = 280 wide and starts at x 160. The right label
        /// starts at 300 + 140 + 10 = 450.
        /// </summary>
        private void DrawSliders(ref OpTab tab)
        {
            if (sliderConfigurables.Count != sliderMainTextLabels.Count) return;
            if (sliderConfigurables.Count != sliderTextLabelsLeft.Count) return;
            if (sliderConfigurables.Count != sliderTextLabelsRight.Count) return;
            var totalWidth = marginX.y - marginX.x;
            var totalMid = marginX.x + 0.5f * totalWidth;
            var labelWidth = 0.20f * totalWidth;
            var sliderWidth = totalWidth - 2 * labelWidth - spacing;
            for (int i = 0; i < sliderConfigurables.Count; i++)
            {
                AddNewLine(2);
                var labelLeft = sliderTextLabelsLeft[i];
                labelLeft.pos = new Vector2(marginX.x, pos.y + 5);
                labelLeft.size = new Vector2(labelWidth, fontHeight);
                tab.AddItems(labelLeft);

                var configurable = sliderConfigurables[i];
                var slider = new OpSlider(configurable, new Vector2(totalMid - 0.5f * sliderWidth, pos.y), (int)sliderWidth)
                {
                    size = new Vector2(sliderWidth, fontHeight),
                    description = configurable.info?.description ?? ""
                };
                tab.AddItems(slider);

                var labelRight = sliderTextLabelsRight[i];
                labelRight.pos = new Vector2(totalMid + 0.5f * sliderWidth + 0.5f * spacing, pos.y + 5);
                labelRight.size = new Vector2(labelWidth, fontHeight);
                tab.AddItems(labelRight);

                // AddTextLabel lowers y by one font height, so the main caption lands beneath its
                // slider.
                AddTextLabel(sliderMainTextLabels[i]);
                DrawTextLabels(ref tab);
                if (i < sliderConfigurables.Count - 1)
                {
                    AddNewLine();
                }
            }
            sliderConfigurables.Clear();
            sliderMainTextLabels.Clear();
            sliderTextLabelsLeft.Clear();
            sliderTextLabelsRight.Clear();
        }

        /// <summary>
        /// Only the first label queued for a row lowers pos.y, so the row takes that label's
        /// height: 40 for big text, 20 otherwise. Later labels in the same row do not move the
        /// cursor.
        /// </summary>
        private void AddTextLabel(string text, FLabelAlignment alignment = FLabelAlignment.Center, bool bigText = false)
        {
            var labelHeight = (bigText ? 2 : 1) * fontHeight;
            if (textLabels.Count == 0)
            {
                pos.y -= labelHeight;
            }
            var labelText = new OpLabel(new Vector2(), new Vector2(20, labelHeight), text, alignment, bigText)
            {
                autoWrap = true
            };
            textLabels.Add(labelText);
        }

        /// <summary>
        /// Splits the row evenly among the queued labels and resets x afterward. A label queued
        /// with width 20 gains labelWidth - 20, so for example a 500-wide row with two labels gives
        /// two labels 250 wide.
        /// </summary>
        private void DrawTextLabels(ref OpTab tab)
        {
            if (textLabels.Count == 0) return;
            var totalWidth = (marginX.y - marginX.x);
            var labelWidth = totalWidth / textLabels.Count;
            foreach (var label in textLabels)
            {
                label.pos = pos;
                label.size += new Vector2(labelWidth - 20, 0);
                tab.AddItems(label);
                pos.x += labelWidth;
            }
            pos.x = marginX.x;
            textLabels.Clear();
        }
    }
}
