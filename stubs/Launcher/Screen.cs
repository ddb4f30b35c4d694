// Stands in for the phone's screen and touch screen: prints the page the app shows as text and
// delivers typed touches, through the Android stand-in's host (Xamarin.Forms.Platform.Android.StandIn.Host).
// The app's own controls (ImageButton, ImageSequenceButton, Lever) are touched through their
// renderers' native views as MotionEvents; the other elements through the Forms element, as the
// platform's renderers would.
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.Graphics;
using Android.Views;
using View = Android.Views.View;
using LocoOperator.Droid;
using LocoOperator.Droid.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.StandIn;

namespace LocoOperator.Launcher
{
    /// <summary>A touch the screen cannot make (unknown or hidden element, no alert, bad index).</summary>
    public class ScreenException : Exception
    {
        public ScreenException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The phone's screen. Every touch waits until the main thread is idle before it returns; a
    /// touch the screen cannot make throws ScreenException; an exception thrown by the app's
    /// handler during the touch is rethrown (as AggregateException).
    /// </summary>
    public class Screen
    {
        private const int LongPressMillis = 500;
        private const float TouchSlopDp = 8;

        private int _urisShown;
        private int _errorsShown;

        /// <summary>
        /// Starts the main thread and the app: its MainLauncher activity, or, given a link
        /// (e.g. wfitrxloco://127.0.0.2), the activity whose intent filter takes the link's
        /// scheme, with the link as the intent's Data.
        /// </summary>
        public void Start(string link = null)
        {
            Assembly app = typeof(MainActivity).Assembly;
            Host.Start();
            if (link == null)
            {
                Host.Launch(app);
                return;
            }

            var uri = global::Android.Net.Uri.Parse(link);
            Type activity = app.GetTypes().First(t => t.GetCustomAttributes<global::Android.App.IntentFilterAttribute>()
                .Any(f => f.DataScheme == uri.Scheme && f.Actions.Contains(global::Android.Content.Intent.ActionView)));
            var context = global::Android.App.Application.Context;
            context.StartActivity(new global::Android.Content.Intent(context, activity) { Action = global::Android.Content.Intent.ActionView }.SetData(uri));
            Host.WaitIdle();
        }

        // ---- What the screen shows ----

        /// <summary>
        /// The visible page as text: one line per visible element (unnamed layouts are left out and
        /// their children take their place), indented by depth, with its type (c: for the app's
        /// controls), x:Name and text or value; a line "! draw ..." under a native view whose Draw
        /// throws; then the pending alert and the URIs opened since the last Show.
        /// </summary>
        public string Show()
        {
            var text = new StringBuilder();
            Host.Invoke(() =>
            {
                Page page = Host.Page;
                if (page == null)
                {
                    text.AppendLine("(no page)");
                    return;
                }
                Dictionary<Element, string> names = Names(page).GroupBy(n => n.Value).ToDictionary(g => g.Key, g => g.First().Key);
                ShowElement(page, 0, names, text);
            });

            var alert = Host.PendingAlert;
            if (alert != null)
            {
                text.Append("alert \"").Append(alert.Title).Append("\": \"").Append(alert.Message).Append('"');
                if (alert.Accept != null)
                {
                    text.Append(" [accept \"").Append(alert.Accept).Append("\"]");
                }
                if (alert.Cancel != null)
                {
                    text.Append(" [cancel \"").Append(alert.Cancel).Append("\"]");
                }
                text.AppendLine();
            }

            var uris = Host.OpenedUris;
            for (int i = Math.Min(_urisShown, uris.Count); i < uris.Count; i++)
            {
                text.Append("opened ").AppendLine(uris[i].ToString());
            }
            _urisShown = uris.Count;
            return text.ToString();
        }

        private void ShowElement(Element element, int depth, Dictionary<Element, string> names, StringBuilder text)
        {
            if (!IsShownHere(element))
            {
                return;
            }

            names.TryGetValue(element, out string name);
            bool printed = name != null || !(element is Layout);
            if (printed)
            {
                text.Append(' ', depth * 2).AppendLine(Describe(element, name));
                View native = element is VisualElement visual ? Host.GetNativeView(visual) : null;
                if (native != null && native.Width > 0 && native.Height > 0)
                {
                    try
                    {
                        native.Draw(new Canvas(Bitmap.CreateBitmap(native.Width, native.Height, Bitmap.Config.Argb8888)));
                    }
                    catch (Exception ex)
                    {
                        string[] frames = (ex.StackTrace ?? "").Split('\n').Select(f => f.Trim()).ToArray();
                        string frame = frames.FirstOrDefault(f => !f.StartsWith("at System.")) ?? frames.FirstOrDefault();
                        text.Append(' ', depth * 2 + 2).Append("! draw ").Append(ex.GetType().Name).Append(": ").Append(ex.Message).Append(' ').AppendLine(frame);
                    }
                }
                depth++;
            }

            if (element is ListView)
            {
                return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                ShowElement(child, depth, names, text);
            }
        }

        private static string Describe(Element element, string name)
        {
            Type type = element.GetType();
            var text = new StringBuilder(type.Namespace == "LocoOperator.Controls" ? "c:" + type.Name : type.Name);
            if (name != null)
            {
                text.Append(' ').Append(name);
            }

            switch (element)
            {
                case Label label:
                    text.Append(Quote(label.Text ?? label.FormattedText?.ToString()));
                    break;
                case Button button:
                    text.Append(Quote(button.Text));
                    break;
                case InputView input:
                    text.Append(Quote(input.Text));
                    break;
                case Picker picker:
                    text.Append(" selected=").Append(picker.SelectedIndex).Append(Items(picker.Items, picker.SelectedIndex));
                    break;
                case ListView list:
                    var items = (list.ItemsSource ?? new object[0]).Cast<object>().ToList();
                    text.Append(Items(items.Select(DisplayName).ToList(), items.IndexOf(list.SelectedItem)));
                    break;
                case Controls.Lever lever:
                    text.Append(" value=").Append(Number(lever.Value)).Append(" target=").Append(lever.Target)
                        .Append(" (").Append(Number(lever.Minimum)).Append("..").Append(Number(lever.Maximum)).Append(')');
                    break;
                case Controls.Speedometer speedometer:
                    text.Append(" value=").Append(Number(speedometer.Value)).Append(' ').Append(speedometer.UnitsText)
                        .Append(" (").Append(Number(speedometer.Minimum)).Append("..").Append(Number(speedometer.Maximum)).Append(')');
                    break;
                case Slider slider:
                    text.Append(" value=").Append(Number(slider.Value))
                        .Append(" (").Append(Number(slider.Minimum)).Append("..").Append(Number(slider.Maximum)).Append(')');
                    break;
                case ProgressBar progress:
                    text.Append(" progress=").Append(Number(progress.Progress));
                    break;
                case Switch toggle:
                    text.Append(toggle.IsToggled ? " on" : " off");
                    break;
                case CheckBox check:
                    text.Append(check.IsChecked ? " checked" : " unchecked");
                    break;
                case ActivityIndicator indicator:
                    text.Append(indicator.IsRunning ? " running" : " stopped");
                    break;
                case Controls.ImageButton imageButton:
                    text.Append(' ').Append(imageButton.ImageFile);
                    break;
                case Controls.ImageSequenceButton sequenceButton:
                    var state = sequenceButton.ImageStates?.ElementAtOrDefault(sequenceButton.StateId);
                    text.Append(" state=").Append(sequenceButton.StateId).Append(' ').Append(state?.ImageFile ?? "(no such state)");
                    break;
            }

            if (element is VisualElement visual && !visual.IsEnabled)
            {
                text.Append(" (disabled)");
            }
            return text.ToString();
        }

        private static string Quote(string text) => " \"" + text + "\"";

        private static string Number(double value) => value.ToString(CultureInfo.InvariantCulture);

        private static string Items(IList<string> items, int selected)
        {
            return " [" + string.Join(", ", items.Select((item, i) => (i == selected ? "*" : "") + i + ": " + item)) + "]";
        }

        // A list item's DisplayName, else its text.
        private static string DisplayName(object item)
        {
            PropertyInfo property = item?.GetType().GetProperty("DisplayName");
            return property != null ? property.GetValue(item)?.ToString() : item?.ToString();
        }

        // Shown unless hidden itself, or laid out to no width or height.
        private static bool IsShownHere(Element element)
        {
            if (!(element is VisualElement visual))
            {
                return true;
            }
            return visual.IsVisible && visual.Width != 0 && visual.Height != 0;
        }

        // Shown, with every ancestor, on the page on the screen.
        private static bool IsShown(Element element)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                if (!IsShownHere(e))
                {
                    return false;
                }
                if (e == Host.Page)
                {
                    return true;
                }
            }
            return false;
        }

        // The page's x:Name fields (XamlG's, then any other field holding an element), by name.
        private static Dictionary<string, Element> Names(Page page)
        {
            var fields = new List<FieldInfo>();
            for (Type type = page.GetType(); type != null && type.Assembly == page.GetType().Assembly; type = type.BaseType)
            {
                fields.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            }

            var names = new Dictionary<string, Element>();
            foreach (FieldInfo field in fields.OrderBy(f => f.GetCustomAttribute<GeneratedCodeAttribute>() == null))
            {
                if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(page) is Element element && !names.ContainsKey(field.Name))
                {
                    names[field.Name] = element;
                }
            }
            return names;
        }

        /// <summary>
        /// The element NAME: the page's x:Name field of that name, else the visible Button with that
        /// text; null if there is none. Hidden elements are found too.
        /// </summary>
        public Element Find(string name)
        {
            return Host.Invoke(() =>
            {
                Page page = Host.Page;
                if (page == null)
                {
                    return null;
                }
                if (Names(page).TryGetValue(name, out Element element))
                {
                    return element;
                }
                return ((IElementController)page).Descendants().OfType<Button>().FirstOrDefault(b => b.Text == name && IsShown(b));
            });
        }

        // The shown element NAME, else ScreenException.
        private T FindShown<T>(string name) where T : Element
        {
            Element element = Find(name);
            if (element == null)
            {
                throw new ScreenException("unknown " + name);
            }
            if (!Host.Invoke(() => IsShown(element)))
            {
                throw new ScreenException("hidden " + name);
            }
            if (!(element is T found))
            {
                throw new ScreenException("not a " + typeof(T).Name + ": " + name + " (" + element.GetType().Name + ")");
            }
            return found;
        }

        private static void CheckEnabled(VisualElement element, string name)
        {
            if (!element.IsEnabled)
            {
                throw new ScreenException("disabled " + name);
            }
        }

        private static bool IsOwnControl(Element element)
        {
            return element is Controls.ImageButton || element is Controls.ImageSequenceButton || element is Controls.Lever;
        }

        private static View NativeView(VisualElement element, string name)
        {
            View view = Host.GetNativeView(element);
            if (view == null || view.Width <= 0 || view.Height <= 0)
            {
                throw new ScreenException("no native view with a size for " + name);
            }
            return view;
        }

        // ---- Touches ----

        /// <summary>
        /// Taps NAME: the app's controls get down and up at their centre; a Button (or Forms
        /// ImageButton) Pressed, Released and Clicked; a Switch or CheckBox toggles; another view
        /// runs its TapGestureRecognizers.
        /// </summary>
        public void Tap(string name)
        {
            VisualElement element = FindShown<VisualElement>(name);
            if (IsOwnControl(element))
            {
                Host.Tap(NativeView(element, name));
                return;
            }

            CheckEnabled(element, name);
            switch (element)
            {
                case IButtonController button:
                    Host.Invoke(() =>
                    {
                        button.SendPressed();
                        button.SendReleased();
                        button.SendClicked();
                    });
                    break;
                case Switch toggle:
                    Host.Invoke(() => toggle.SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled));
                    break;
                case CheckBox check:
                    Host.Invoke(() => check.SetValueFromRenderer(CheckBox.IsCheckedProperty, !check.IsChecked));
                    break;
                case Xamarin.Forms.View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.NumberOfTapsRequired == 1):
                    Host.Invoke(() =>
                    {
                        foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.NumberOfTapsRequired == 1).ToList())
                        {
                            tap.SendTapped(view);
                        }
                    });
                    break;
                default:
                    throw new ScreenException("cannot tap " + name + " (" + element.GetType().Name + ")");
            }
            Host.WaitIdle();
        }

        /// <summary>
        /// Long-presses NAME: the app's controls get down, 500 ms, up at their centre; a Button is
        /// Pressed, held 500 ms, then Released and Clicked (as Android clicks a button on release
        /// when nothing takes the long press).
        /// </summary>
        public void Hold(string name)
        {
            VisualElement element = FindShown<VisualElement>(name);
            if (IsOwnControl(element))
            {
                Host.Hold(NativeView(element, name));
                return;
            }

            CheckEnabled(element, name);
            if (!(element is IButtonController button))
            {
                throw new ScreenException("cannot hold " + name + " (" + element.GetType().Name + ")");
            }
            Host.Invoke(() => button.SendPressed());
            Thread.Sleep(LongPressMillis);
            Host.WaitIdle();
            Host.Invoke(() =>
            {
                button.SendReleased();
                button.SendClicked();
            });
            Host.WaitIdle();
        }

        /// <summary>Types into the Entry or Editor NAME: it gains focus, its Text becomes TEXT, it loses focus.</summary>
        public void Type(string name, string text)
        {
            InputView input = FindShown<InputView>(name);
            CheckEnabled(input, name);
            Host.Invoke(() =>
            {
                input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                input.SetValueFromRenderer(InputView.TextProperty, text);
                input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            });
            Host.WaitIdle();
        }

        /// <summary>Picks item INDEX of the Picker NAME (SelectedIndexChanged).</summary>
        public void Pick(string name, int index)
        {
            Picker picker = FindShown<Picker>(name);
            CheckEnabled(picker, name);
            if (index < 0 || index >= picker.Items.Count)
            {
                throw new ScreenException("no item " + index + " in " + name);
            }
            Host.Invoke(() => picker.SetValueFromRenderer(Picker.SelectedIndexProperty, index));
            Host.WaitIdle();
        }

        /// <summary>Selects item INDEX of the ListView NAME's ItemsSource (ItemSelected).</summary>
        public void Select(string name, int index)
        {
            ListView list = FindShown<ListView>(name);
            CheckEnabled(list, name);
            object item = (list.ItemsSource ?? new object[0]).Cast<object>().ElementAtOrDefault(index);
            if (index < 0 || item == null)
            {
                throw new ScreenException("no item " + index + " in " + name);
            }
            Host.Invoke(() => list.SelectedItem = item);
            Host.WaitIdle();
        }

        /// <summary>
        /// Moves the slider NAME to VALUE: a Lever by a drag on its LeverView from the handle to
        /// VALUE's place (first moving past the touch slop when VALUE is near); a Forms Slider by
        /// setting Value.
        /// </summary>
        public void Slide(string name, double value)
        {
            Slider slider = FindShown<Slider>(name);
            if (!(slider is Controls.Lever))
            {
                CheckEnabled(slider, name);
                Host.Invoke(() => slider.SetValueFromRenderer(Slider.ValueProperty, value));
                Host.WaitIdle();
                return;
            }

            var lever = (LeverView)NativeView(slider, name);
            float x = lever.Width / 2f;
            float startY = LeverY(lever, lever.Progress);
            float endY = LeverY(lever, (int)Math.Round(value));
            float slop = TouchSlopDp * lever.Resources.DisplayMetrics.Density + 2;
            Host.Touch(lever, MotionEventActions.Down, x, startY);
            if (Math.Abs(endY - startY) <= slop)
            {
                Host.Touch(lever, MotionEventActions.Move, x, startY > lever.Height / 2f ? startY - slop : startY + slop);
            }
            const int steps = 8;
            for (int i = 1; i <= steps; i++)
            {
                Host.Touch(lever, MotionEventActions.Move, x, startY + (endY - startY) * i / steps);
            }
            Host.Touch(lever, MotionEventActions.Up, x, endY);
            Host.WaitIdle();
        }

        // The y of VALUE on LeverView's track: the handle's centre runs from Height - half (Min)
        // up to half (Max), half being a quarter of the view's smaller side.
        private static float LeverY(LeverView lever, int value)
        {
            float half = Math.Min(lever.Width, lever.Height) / 4f;
            float top = half;
            float bottom = lever.Height - half;
            value = Math.Max(lever.Min, Math.Min(lever.Max, value));
            return bottom - (bottom - top) * (value - lever.Min) / Math.Max(1, lever.Max - lever.Min);
        }

        /// <summary>Presses the pending alert's accept (true) or cancel (false) button.</summary>
        public void Answer(bool accept)
        {
            var alert = Host.PendingAlert;
            if (alert == null)
            {
                throw new ScreenException("no alert");
            }
            if ((accept ? alert.Accept : alert.Cancel) == null)
            {
                throw new ScreenException("the alert has no " + (accept ? "accept" : "cancel") + " button");
            }
            Host.AnswerAlert(accept);
        }

        /// <summary>The phone's back button.</summary>
        public void Back()
        {
            Host.Back();
        }

        /// <summary>Lets MS milliseconds pass, then waits until the main thread is idle.</summary>
        public void Wait(int milliseconds)
        {
            Thread.Sleep(milliseconds);
            Host.WaitIdle();
        }

        // ---- Command loop ----

        /// <summary>
        /// Reads commands, one a line, until quit, the end of input or the app finishing:
        ///   show | tap NAME | hold NAME | type NAME TEXT | pick NAME INDEX | select NAME INDEX |
        ///   slide NAME VALUE | answer accept|cancel | back | wait MS | quit
        /// Each command is echoed as "> command"; then come its output, "? ..." for a touch the
        /// screen cannot make, "! ..." for an exception the touch raised, and "! error: ..." for
        /// each new exception on the main thread (Host.Errors).
        /// </summary>
        public void Run(TextReader input, TextWriter output)
        {
            PrintErrors(output);
            string line;
            while (!Host.IsFinished && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                output.WriteLine("> " + line);
                if (line == "quit")
                {
                    break;
                }
                try
                {
                    Execute(line, output);
                }
                catch (ScreenException ex)
                {
                    output.WriteLine("? " + ex.Message);
                }
                catch (Exception ex)
                {
                    output.WriteLine("! " + (ex is AggregateException aggregate && aggregate.InnerExceptions.Count == 1 ? aggregate.InnerException : ex));
                }
                PrintErrors(output);
                output.Flush();
            }
            if (Host.IsFinished)
            {
                output.WriteLine("(the app has finished)");
            }
            output.Flush();
        }

        private void Execute(string line, TextWriter output)
        {
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (command)
            {
                case "show":
                    output.Write(Show());
                    break;
                case "tap":
                    Tap(rest);
                    break;
                case "hold":
                    Hold(rest);
                    break;
                case "type":
                    int textStart = rest.IndexOf(' ');
                    Type(textStart < 0 ? rest : rest.Substring(0, textStart), textStart < 0 ? "" : rest.Substring(textStart + 1));
                    break;
                case "pick":
                    Pick(NameBeforeLast(rest), (int)LastNumber(rest));
                    break;
                case "select":
                    Select(NameBeforeLast(rest), (int)LastNumber(rest));
                    break;
                case "slide":
                    Slide(NameBeforeLast(rest), LastNumber(rest));
                    break;
                case "answer":
                    if (rest != "accept" && rest != "cancel")
                    {
                        throw new ScreenException("answer accept|cancel");
                    }
                    Answer(rest == "accept");
                    break;
                case "back":
                    Back();
                    break;
                case "wait":
                    Wait((int)LastNumber(rest));
                    break;
                default:
                    throw new ScreenException("unknown command " + command);
            }
        }

        private static string NameBeforeLast(string rest)
        {
            int last = rest.LastIndexOf(' ');
            return last < 0 ? rest : rest.Substring(0, last).Trim();
        }

        private static double LastNumber(string rest)
        {
            string number = rest.Substring(rest.LastIndexOf(' ') + 1);
            if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                throw new ScreenException("not a number: " + number);
            }
            return value;
        }

        private void PrintErrors(TextWriter output)
        {
            IReadOnlyList<Exception> errors = Host.Errors;
            for (int i = Math.Min(_errorsShown, errors.Count); i < errors.Count; i++)
            {
                output.WriteLine("! error: " + errors[i]);
            }
            _errorsShown = errors.Count;
        }
    }
}
