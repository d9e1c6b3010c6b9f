// Stand-in for the [dm] marker attribute on PlayerTheme. The marker carries no arguments and no
// behaviour; this declaration only lets the attribute compile.
public sealed class dmAttribute : System.Attribute {
}
