/*
 * Markup extension that builds one Style from a space-separated list of resource keys, resolving
 * each as a static resource and merging the results, in the listed order, into a fresh Style.
 */
namespace App.Player
{
    using System;
    using System.Windows;
    using System.Windows.Markup;

    [MarkupExtensionReturnType(typeof(Style))]
    public sealed class MergedStyleExtension : MarkupExtension
    {
        private readonly string[] _styles;

        public MergedStyleExtension(string styles)
        {
            if (string.IsNullOrWhiteSpace(styles))
            {
                // Whitespace-only input also ends up here, not just null or empty input.
                throw new ArgumentNullException("styles");
            }

            _styles = styles.Split(separator: new char[] { ' ' }, options: StringSplitOptions.RemoveEmptyEntries);
            if (_styles.Length == 0)
            {
                throw new ArgumentException();
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            Style style = new Style();
            foreach (string t in _styles)
            {
                object o = t;
                // "." stands for the type of the object the style is applied to, which is the key
                // of its implicit style; for "Base ." on a Button, the keys "Base" and
                // typeof(Button) are merged.
                if (t == ".")
                {
                    IProvideValueTarget target = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
                    o = target.TargetObject.GetType();
                }
                Style srcStyle = new StaticResourceExtension(o).ProvideValue(serviceProvider) as Style;
                if (srcStyle is null)
                {
                    throw new ArgumentException();
                }
                StyleExtensions.MergeStyle(style, srcStyle);
            }
            return style;
        }
    }
}
