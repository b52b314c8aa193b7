using Xamarin.Forms;

namespace Common.Core.Controls
{
    /// <summary>
    /// An editor that grows with its text up to MaxLines lines, with an optional border.
    /// </summary>
    public class ExpandableEditor : Editor
    {
        public static readonly BindableProperty HasBorderProperty =
            BindableProperty.Create(nameof(HasBorder), typeof(bool), typeof(ExpandableEditor), false);

        public static readonly BindableProperty MaxLinesProperty =
            BindableProperty.Create(nameof(MaxLines), typeof(int), typeof(ExpandableEditor), 0);

        public ExpandableEditor()
        {
            AutoSize = EditorAutoSizeOption.TextChanges;
        }

        public bool HasBorder
        {
            get { return (bool)GetValue(HasBorderProperty); }
            set { SetValue(HasBorderProperty, value); }
        }

        /// <summary>
        /// The number of lines the editor grows to before it scrolls; 0 means no limit.
        /// </summary>
        public int MaxLines
        {
            get { return (int)GetValue(MaxLinesProperty); }
            set { SetValue(MaxLinesProperty, value); }
        }
    }
}
