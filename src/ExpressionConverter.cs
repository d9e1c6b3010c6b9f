using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

/// <summary>
/// Converts bound values with a math expression, given as the converter parameter, consisting of constants,
/// bound values by index in braces ({0} is the first) and simple 4-operator arithmetic.
///
/// The expression language consists only of 4 operators: +, -, *, /
/// Order of operations is left to right.
///
/// Each expression string is parsed once into a tree of expressions and cached. This reduces the work needed
/// for binding and recalculation.
/// </summary>
public class ExpressionConverter : MarkupExtension, IMultiValueConverter, IValueConverter {
  // Cache of expressions from strings
  private readonly Dictionary<string, IEvaluator> _cache = new Dictionary<string, IEvaluator>();

  /// <summary>
  /// A single bound value becomes argument 0, so expressions written for multi-bindings also work
  /// for a plain binding.
  /// </summary>
  public object Convert( object value, Type targetType, object parameter, CultureInfo culture ) =>
      Convert( new[] { value }, targetType, parameter, culture );

  public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture ) =>
      throw new NotImplementedException();

  /// <summary>
  /// Every failure, such as a null parameter, a bad constant, division by zero or an unsupported
  /// target type, is passed to OnError and yields UnsetValue. The binding then falls back instead
  /// of throwing.
  /// </summary>
  public object Convert( object[] values, Type targetType, object parameter, CultureInfo culture ) {
    try {
      var value = GetExpression( parameter.ToString() ).Evaluate( values );

      // Capture the potential type to allow embedding an expression in somewhere requiring simple arithmetic
      if( targetType == typeof( decimal ) ) return value;
      if( targetType == typeof( string ) ) return value.ToString( CultureInfo.InvariantCulture );
      // Casting decimal to int or long truncates toward zero, so 7/2 gives 3. A value out of range
      // throws OverflowException, which the catch below handles.
      if( targetType == typeof( int ) ) return (int) value;
      if( targetType == typeof( double ) ) return (double) value;
      if( targetType == typeof( long ) ) return (long) value;

      throw new ArgumentException( $"Unsupported return type {targetType.FullName}" );
    } catch( Exception ex ) {
      OnError( ex );
    }

    return DependencyProperty.UnsetValue;
  }

  public object[] ConvertBack( object value, Type[] targetTypes, object parameter, CultureInfo culture ) =>
      throw new NotImplementedException();

  /// <summary>
  /// Returning the instance lets the converter be written inline as a markup extension in XAML.
  /// </summary>
  public override object ProvideValue( IServiceProvider serviceProvider ) => this;

  protected virtual void OnError( Exception exception ) {
    Console.WriteLine( exception.Message );
  }

  /// <summary>
  /// The cache is keyed by the exact parameter text, so "1+2" and "1 + 2" are parsed and stored
  /// separately.
  /// </summary>
  private IEvaluator GetExpression( string expression ) {
    if( !_cache.TryGetValue( expression, out var root ) ) {
      root = new ExpressionParser().Parse( expression );
      _cache[expression] = root;
    }

    return root;
  }

  private sealed class ExpressionParser {
    private string _expression;
    private int _operator;

    // This is the master tree parsing function. It moves down one operator at a time until an
    // expression of a single operator and two expressions is returned. That expression is then
    // a child of the expression  that is returned from the recursive call.
    public IEvaluator Parse( string expression ) {
      _expression = expression;
      // The rightmost operator becomes the root, so everything to its left is evaluated first.
      // This gives left-to-right order: "2+3*4" parses as (2+3)*4 = 20, not 14.
      _operator = FindEndOfShallowestOperator( 0, expression.Length );

      // An empty operand, as in "2+" or "-1", makes expression[0] throw. A leading '-' is always
      // read as an operator, so negative constants cannot be written.
      if( _operator < 0 ) {
        // No operator: a constant, or a bound value written as its index in braces, such as {0}
        return char.IsDigit( expression[0] ) ? (IEvaluator) new ConstantNode( expression ) : new IntegerNode( expression.Trim( '{', '}' ) );
      }

      // Return an expression comprised of the current operator between the left and right sub-
      // expressions. Left is to the left of the operator, includes everything to the left. Right
      // is to right, includes everything to the right.
      return new BinaryOperation( expression[_operator], Left(), Right() );
    }

    // Each side is parsed by its own parser
    private IEvaluator Right() => new ExpressionParser().Parse( RightExpressionString() );
    private IEvaluator Left() => new ExpressionParser().Parse( LeftExpressionString() );
    public int FindEndOfShallowestOperator( int start, int end ) {
      // This parser does not support pemdas so scan all operators in the
      // expression from left to right and use the right most operator
      int index = -1;

      for( int i = start; i < end; ++i ) {
        if( _expression[i] == '+'
         || _expression[i] == '-'
         || _expression[i] == '*'
         || _expression[i] == '/' ) {
          // Find right most operator
          index = i;
        }
      }
      return index;
    }
    private string RightExpressionString() => _expression.Substring( _operator + 1, _expression.Length - _operator - 1 ).Trim();
    private string LeftExpressionString() => _expression.Substring( 0, _operator ).Trim();
  }

  private interface IEvaluator {
    decimal Evaluate( object[] args );
  }
  private sealed class BinaryOperation : IEvaluator {
    private readonly Func<decimal, decimal, decimal> _operator;
    private readonly IEvaluator _left;
    private readonly IEvaluator _right;

    public BinaryOperation( char op, IEvaluator left, IEvaluator right ) {
      _left = left;
      _right = right;

      switch( op ) {
        case '+': _operator = (l, r) => l + r; break;
        case '-': _operator = (l, r) => l - r; break;
        case '*': _operator = (l, r) => l * r; break;
        case '/': _operator = (l, r) => l / r; break;

        default: throw new ArgumentException( $"Unsupported operator {op}" );
      };
    }

    public decimal Evaluate( object[] args ) => _operator( _left.Evaluate( args ), _right.Evaluate( args ) );
  }

  // A decimal constant written in the expression.
  private sealed class ConstantNode : IEvaluator {
    private readonly decimal _value;

    public ConstantNode( string value ) {
      // Constants are parsed with en-US rules whatever the binding culture, so '.' is always the
      // decimal separator.
      if( !decimal.TryParse( value, NumberStyles.Any, new CultureInfo( "en-US" ), out _value ) ) {
        throw new ArgumentException( $"Constant value {value} must be a valid decimal number" );
      }
    }

    public decimal Evaluate( object[] args ) => _value;
  }

  private sealed class GroupNode : IEvaluator {
    private readonly IEvaluator _inner;

    public GroupNode( IEvaluator inner ) {
      _inner = inner;
    }

    public decimal Evaluate( object[] args ) => _inner.Evaluate( args );
  }

  private sealed class IntegerNode : IEvaluator {
    private readonly int _index;

    public IntegerNode( string index ) {
      if( !int.TryParse( index, out _index ) || _index < 0 ) {
        throw new ArgumentException( string.Format( StringResolver.Lookup( -465990784 ), index ) );
      }
    }

    public IntegerNode( int index ) {
      _index = index;
    }

    /// <summary>
    /// Throws if the expression names an index beyond the bound values, or if the value cannot be
    /// converted to decimal.
    /// </summary>
    public decimal Evaluate( object[] args ) => System.Convert.ToDecimal( args[_index], CultureInfo.InvariantCulture );
  }
}
