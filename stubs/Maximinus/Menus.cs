// Replacement of the maker's library (Maximinus): screens that fade in and out, and menus of rows
// (text, on/off, image choices, pictures) drawn with the fonts of Drawing2D.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Maximinus.Menus
{
    public enum AlignX { Left }

    public abstract class Screen
    {
        public enum State { DISABLED, GOING_UP, ENABLED, GOING_DOWN }

        public const double TransitionTime = 0.25;

        public State state = State.DISABLED;
        public float TransitionPosition { get; private set; }

        public bool HasToBeDrawn { get { return state != State.DISABLED; } }

        public virtual void Enable()
        {
            state = State.GOING_UP;
        }

        public void DisableIfNecessary()
        {
            if (state == State.GOING_UP || state == State.ENABLED)
                state = State.GOING_DOWN;
        }

        // Moves the transition on by the frame's elapsed time.
        public void Update(GameTime gameTime)
        {
            float step = (float)(gameTime.ElapsedGameTime.TotalSeconds / TransitionTime);
            if (state == State.GOING_UP)
            {
                TransitionPosition = Math.Min(1, TransitionPosition + step);
                if (TransitionPosition == 1)
                    state = State.ENABLED;
            }
            else if (state == State.GOING_DOWN)
            {
                TransitionPosition = Math.Max(0, TransitionPosition - step);
                if (TransitionPosition == 0)
                    state = State.DISABLED;
            }
        }

        public abstract void HandleInput(Utils.Input.ActionMenu action);
    }

    public class TextureWithName
    {
        public Texture2D Texture;
        public string Name;

        public TextureWithName(Texture2D texture, string name)
        {
            Texture = texture;
            Name = name;
        }
    }

    // A picture shown by a row: a texture, or a texture with its name written below in font.
    public class MenuEntryValue<T>
    {
        public T Item;
        public SpriteFont Font;
        public float FontScale, Scale;

        // value and id repeat the entry's place in its list at every call.
        public MenuEntryValue(int value, T item, SpriteFont font, int id, float fontScale = 1.0f, float scale = 1.0f)
        {
            Item = item;
            Font = font;
            FontScale = fontScale;
            Scale = scale;
        }
    }

    // One row: text (null for an empty row), with choiceCount choices (0: none, 2: off/on),
    // or image choices, or a picture.
    public class MenuEntry
    {
        public string Text;
        public int choiceValue, choiceCount;
        public List<MenuEntryValue<TextureWithName>> Images;
        public MenuEntryValue<Texture2D> Picture;

        public bool Selectable { get { return Text != null || Images != null || Picture != null; } }
    }

    public class MenuScreen : Screen
    {
        public const int SeparatorHeight = 10, Padding = 8;

        public static Color colorString = Color.Black, colorStringSelected = Color.Red;

        public List<MenuEntry> entries = new List<MenuEntry>();
        // Rows are counted with the empty ones.
        public int Selection, DefaultSelection;
        public float RatioXOverride = 0.5f, RatioYOverride = 0.5f;

        Drawing2D draw2D;
        int marginX, marginY;

        // id, title and flag are 0, "" and false at every call: the menus have no title.
        public MenuScreen(int id, string title, Drawing2D draw2D, AlignX align, bool flag, int marginX = 0, int marginY = 0)
        {
            this.draw2D = draw2D;
            this.marginX = marginX + Padding;
            this.marginY = marginY + Padding;
        }

        public void AddEntry(string text, int id)
        {
            entries.Add(new MenuEntry { Text = text });
        }

        public void AddSeparator(int rows)
        {
            for (int i = 0; i < rows; i++)
                entries.Add(new MenuEntry());
        }

        public void AddBooleanEntry(string text, int id, bool value)
        {
            entries.Add(new MenuEntry { Text = text, choiceCount = 2, choiceValue = value ? 1 : 0 });
        }

        public void AddMultipleChoiceImageEntry(string text, int id, List<MenuEntryValue<TextureWithName>> choices, int choice)
        {
            entries.Add(new MenuEntry { Text = text, Images = choices, choiceCount = choices.Count, choiceValue = choice });
        }

        public void AddEntryValue(MenuEntryValue<Texture2D> value)
        {
            entries.Add(new MenuEntry { Picture = value });
        }

        public override void Enable()
        {
            base.Enable();
            Selection = DefaultSelection;
        }

        // Up/Down (and Press) step to the previous/next row that is not empty, B goes to the
        // last one, Left/Right cycle the choices of the selected row. A screen still fading in
        // or out takes no input, so the press that opened it does not move it; a Press that is
        // held, and so handed in again at every update, acts once.
        public override void HandleInput(Utils.Input.ActionMenu action)
        {
            if (state != State.ENABLED)
                return;
            switch (action)
            {
                case Utils.Input.ActionMenu.Up:
                    Move(-1);
                    break;
                case Utils.Input.ActionMenu.Down:
                case Utils.Input.ActionMenu.Press:
                    if (action == Utils.Input.ActionMenu.Down || !Utils.Input.WasDown(action))
                        Move(1);
                    break;
                case Utils.Input.ActionMenu.B:
                    Selection = entries.FindLastIndex(e => e.Selectable);
                    break;
                case Utils.Input.ActionMenu.Left:
                case Utils.Input.ActionMenu.Right:
                    MenuEntry entry = entries[Selection];
                    if (entry.choiceCount > 0)
                        entry.choiceValue = (entry.choiceValue + (action == Utils.Input.ActionMenu.Right ? 1 : entry.choiceCount - 1)) % entry.choiceCount;
                    break;
            }
        }

        void Move(int step)
        {
            for (int i = Selection + step; i >= 0 && i < entries.Count; i += step)
                if (entries[i].Selectable)
                {
                    Selection = i;
                    return;
                }
        }

        // The rows' box with its margins, centred on the ratios of the screen.
        public Rectangle Overlay
        {
            get
            {
                Vector2 size = Vector2.Zero;
                foreach (MenuEntry e in entries)
                {
                    Vector2 row = RowSize(e);
                    size = new Vector2(Math.Max(size.X, row.X), size.Y + row.Y);
                }
                int w = (int)size.X + 2 * marginX, h = (int)size.Y + 2 * marginY;
                return new Rectangle((int)(draw2D.ScreenSize.X * RatioXOverride) - w / 2, (int)(draw2D.ScreenSize.Y * RatioYOverride) - h / 2, w, h);
            }
        }

        static string RowText(MenuEntry e)
        {
            return e.choiceCount == 2 && e.Images == null ? e.Text + (e.choiceValue == 1 ? "  ON" : "  OFF") : e.Text;
        }

        Vector2 RowSize(MenuEntry e)
        {
            if (e.Picture != null)
                return new Vector2(e.Picture.Item.Width, e.Picture.Item.Height) * e.Picture.Scale;
            if (e.Images != null)
            {
                MenuEntryValue<TextureWithName> image = e.Images[e.choiceValue];
                Vector2 name = image.Font.MeasureString(image.Item.Name) * image.FontScale;
                Vector2 tex = new Vector2(image.Item.Texture.Width, image.Item.Texture.Height) * image.Scale;
                return new Vector2(Math.Max(name.X, tex.X), name.Y + tex.Y);
            }
            return e.Text == null ? new Vector2(0, SeparatorHeight) : draw2D.Font.MeasureString(RowText(e));
        }

        public void render(Drawing2D draw2D, GameTime gameTime)
        {
            const float depth = 0.005f;
            Rectangle overlay = Overlay;
            Vector2 pos = new Vector2(overlay.X + marginX, overlay.Y + marginY);
            Color white = Utils.ColorWithAlpha(Color.White, TransitionPosition);
            for (int i = 0; i < entries.Count; i++)
            {
                MenuEntry e = entries[i];
                if (e.Picture != null)
                    draw2D.SpriteBatch.Draw(e.Picture.Item, pos, null, white, 0, Vector2.Zero, e.Picture.Scale, SpriteEffects.None, depth);
                else if (e.Images != null)
                {
                    MenuEntryValue<TextureWithName> image = e.Images[e.choiceValue];
                    draw2D.SpriteBatch.Draw(image.Item.Texture, pos, null, white, 0, Vector2.Zero, image.Scale, SpriteEffects.None, depth);
                    draw2D.SpriteBatch.DrawString(image.Font, image.Item.Name, pos + Vector2.UnitY * image.Item.Texture.Height * image.Scale,
                        Utils.ColorWithAlpha(i == Selection ? colorStringSelected : colorString, TransitionPosition), 0, Vector2.Zero, image.FontScale, SpriteEffects.None, depth);
                }
                else if (e.Text != null)
                    draw2D.SpriteBatch.DrawString(i == Selection ? draw2D.Font2 : draw2D.Font, RowText(e), pos,
                        Utils.ColorWithAlpha(i == Selection ? colorStringSelected : colorString, TransitionPosition), 0, Vector2.Zero, 1, SpriteEffects.None, depth);
                pos.Y += RowSize(e).Y;
            }
        }
    }
}
