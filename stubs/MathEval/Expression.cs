// Stand-in for the org.matheval library's org.matheval.Expression (the library is not here): parses
// and evaluates a formula with bound variables: numbers (decimal), strings, booleans, arithmetic
// (+ - * / % ^), comparisons (= == != <> < > <= >=), logic (&& || ! and, or, not), parentheses and
// a few functions (IF, AND, OR, NOT, MIN, MAX, ABS, ROUND, FLOOR, CEILING).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace org.matheval
{
    /// <summary>A formula that is evaluated against bound variables.</summary>
    public class Expression
    {
        private readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private string formula;
        private List<Token> tokens;
        private int pos;

        public Expression()
        {
        }

        public Expression(string formula)
        {
            SetFomular(formula);
        }

        /// <summary>Sets the formula (the library's spelling).</summary>
        public Expression SetFomular(string f)
        {
            formula = f ?? "";
            tokens = null;
            return this;
        }

        /// <summary>Binds a variable to a value (number, bool or string).</summary>
        public Expression Bind(string name, object value)
        {
            variables[name] = Normalize(value);
            return this;
        }

        /// <summary>Evaluates the formula: a decimal, bool or string.</summary>
        public object Eval()
        {
            if (tokens == null)
            {
                tokens = Tokenize(formula);
            }
            pos = 0;
            object v = ParseOr();
            if (Peek().Kind != Kind.End)
            {
                throw new FormatException("unexpected '" + Peek().Text + "' in formula: " + formula);
            }
            return v;
        }

        private enum Kind
        {
            Number,
            String,
            Name,
            Op,
            LParen,
            RParen,
            Comma,
            End
        }

        private struct Token
        {
            public Kind Kind;
            public string Text;
        }

        private static object Normalize(object value)
        {
            if (value == null || value is string || value is bool || value is decimal)
            {
                return value;
            }
            if (value is IConvertible)
            {
                try
                {
                    return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return value.ToString();
                }
            }
            return value.ToString();
        }

        private static List<Token> Tokenize(string s)
        {
            List<Token> list = new List<Token>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                {
                    int start = i;
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.'))
                    {
                        i++;
                    }
                    if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
                    {
                        i++;
                        if (i < s.Length && (s[i] == '+' || s[i] == '-'))
                        {
                            i++;
                        }
                        while (i < s.Length && char.IsDigit(s[i]))
                        {
                            i++;
                        }
                    }
                    list.Add(new Token { Kind = Kind.Number, Text = s.Substring(start, i - start) });
                    continue;
                }
                if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '.'))
                    {
                        i++;
                    }
                    list.Add(new Token { Kind = Kind.Name, Text = s.Substring(start, i - start) });
                    continue;
                }
                if (c == '"' || c == '\'')
                {
                    StringBuilder sb = new StringBuilder();
                    i++;
                    while (i < s.Length && s[i] != c)
                    {
                        if (s[i] == '\\' && i + 1 < s.Length)
                        {
                            i++;
                        }
                        sb.Append(s[i]);
                        i++;
                    }
                    i++;
                    list.Add(new Token { Kind = Kind.String, Text = sb.ToString() });
                    continue;
                }
                if (c == '(')
                {
                    list.Add(new Token { Kind = Kind.LParen, Text = "(" });
                    i++;
                    continue;
                }
                if (c == ')')
                {
                    list.Add(new Token { Kind = Kind.RParen, Text = ")" });
                    i++;
                    continue;
                }
                if (c == ',')
                {
                    list.Add(new Token { Kind = Kind.Comma, Text = "," });
                    i++;
                    continue;
                }
                string two = i + 1 < s.Length ? s.Substring(i, 2) : null;
                if (two == "&&" || two == "||" || two == "==" || two == "!=" || two == "<>" || two == "<=" || two == ">=")
                {
                    list.Add(new Token { Kind = Kind.Op, Text = two });
                    i += 2;
                    continue;
                }
                if ("+-*/%^<>=!&|".IndexOf(c) >= 0)
                {
                    list.Add(new Token { Kind = Kind.Op, Text = c.ToString() });
                    i++;
                    continue;
                }
                throw new FormatException("unexpected character '" + c + "' in formula: " + s);
            }
            list.Add(new Token { Kind = Kind.End, Text = "" });
            return list;
        }

        private Token Peek()
        {
            return tokens[pos];
        }

        private bool AcceptOp(params string[] ops)
        {
            Token t = Peek();
            bool isWordOp = t.Kind == Kind.Name && Array.Exists(ops, o => string.Equals(o, t.Text, StringComparison.OrdinalIgnoreCase));
            if ((t.Kind == Kind.Op && Array.IndexOf(ops, t.Text) >= 0) || isWordOp)
            {
                pos++;
                return true;
            }
            return false;
        }

        private string PeekOp(params string[] ops)
        {
            Token t = Peek();
            return t.Kind == Kind.Op && Array.IndexOf(ops, t.Text) >= 0 ? t.Text : null;
        }

        private object ParseOr()
        {
            object left = ParseAnd();
            while (AcceptOp("||", "|", "or"))
            {
                object right = ParseAnd();
                left = ToBool(left) || ToBool(right);
            }
            return left;
        }

        private object ParseAnd()
        {
            object left = ParseComparison();
            while (AcceptOp("&&", "&", "and"))
            {
                object right = ParseComparison();
                left = ToBool(left) && ToBool(right);
            }
            return left;
        }

        private object ParseComparison()
        {
            object left = ParseAdditive();
            while (true)
            {
                string op = PeekOp("==", "=", "!=", "<>", "<", ">", "<=", ">=");
                if (op == null)
                {
                    return left;
                }
                pos++;
                object right = ParseAdditive();
                left = Compare(left, right, op);
            }
        }

        private object ParseAdditive()
        {
            object left = ParseMultiplicative();
            while (true)
            {
                string op = PeekOp("+", "-");
                if (op == null)
                {
                    return left;
                }
                pos++;
                object right = ParseMultiplicative();
                if (op == "+" && (left is string || right is string))
                {
                    left = ToText(left) + ToText(right);
                }
                else
                {
                    left = op == "+" ? ToNumber(left) + ToNumber(right) : ToNumber(left) - ToNumber(right);
                }
            }
        }

        private object ParseMultiplicative()
        {
            object left = ParsePower();
            while (true)
            {
                string op = PeekOp("*", "/", "%");
                if (op == null)
                {
                    return left;
                }
                pos++;
                decimal a = ToNumber(left);
                decimal b = ToNumber(ParsePower());
                left = op == "*" ? a * b : op == "/" ? a / b : a % b;
            }
        }

        private object ParsePower()
        {
            object left = ParseUnary();
            if (AcceptOp("^"))
            {
                object right = ParsePower();
                return (decimal)Math.Pow((double)ToNumber(left), (double)ToNumber(right));
            }
            return left;
        }

        private object ParseUnary()
        {
            if (AcceptOp("!", "not"))
            {
                return !ToBool(ParseUnary());
            }
            if (AcceptOp("-"))
            {
                return -ToNumber(ParseUnary());
            }
            if (AcceptOp("+"))
            {
                return ToNumber(ParseUnary());
            }
            return ParsePrimary();
        }

        private object ParsePrimary()
        {
            Token t = Peek();
            pos++;
            switch (t.Kind)
            {
                case Kind.Number:
                    return decimal.Parse(t.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
                case Kind.String:
                    return t.Text;
                case Kind.LParen:
                    object v = ParseOr();
                    Expect(Kind.RParen);
                    return v;
                case Kind.Name:
                    if (Peek().Kind == Kind.LParen)
                    {
                        pos++;
                        List<object> args = new List<object>();
                        if (Peek().Kind != Kind.RParen)
                        {
                            args.Add(ParseOr());
                            while (Peek().Kind == Kind.Comma)
                            {
                                pos++;
                                args.Add(ParseOr());
                            }
                        }
                        Expect(Kind.RParen);
                        return Call(t.Text, args);
                    }
                    if (string.Equals(t.Text, "true", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                    if (string.Equals(t.Text, "false", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                    object value;
                    if (variables.TryGetValue(t.Text, out value))
                    {
                        return value;
                    }
                    throw new ArgumentException("variable '" + t.Text + "' is not bound in formula: " + formula);
                default:
                    throw new FormatException("unexpected '" + t.Text + "' in formula: " + formula);
            }
        }

        private void Expect(Kind kind)
        {
            if (Peek().Kind != kind)
            {
                throw new FormatException("expected " + kind + " in formula: " + formula);
            }
            pos++;
        }

        private static object Call(string name, List<object> args)
        {
            switch (name.ToUpperInvariant())
            {
                case "IF":
                    return ToBool(args[0]) ? args[1] : (args.Count > 2 ? args[2] : false);
                case "AND":
                    return args.TrueForAll(ToBool);
                case "OR":
                    return args.Exists(ToBool);
                case "NOT":
                    return !ToBool(args[0]);
                case "MIN":
                    decimal min = ToNumber(args[0]);
                    foreach (object a in args)
                    {
                        min = Math.Min(min, ToNumber(a));
                    }
                    return min;
                case "MAX":
                    decimal max = ToNumber(args[0]);
                    foreach (object a in args)
                    {
                        max = Math.Max(max, ToNumber(a));
                    }
                    return max;
                case "ABS":
                    return Math.Abs(ToNumber(args[0]));
                case "ROUND":
                    return Math.Round(ToNumber(args[0]), args.Count > 1 ? (int)ToNumber(args[1]) : 0, MidpointRounding.AwayFromZero);
                case "FLOOR":
                    return Math.Floor(ToNumber(args[0]));
                case "CEILING":
                    return Math.Ceiling(ToNumber(args[0]));
                // Only these ten functions are known in this stub, so any other name throws here,
                // unlike org.matheval, which offers many more (SQRT, for one).
                default:
                    throw new ArgumentException("unknown function '" + name + "'");
            }
        }

        private static object Compare(object a, object b, string op)
        {
            int c;
            if ((a is decimal || a is bool) && (b is decimal || b is bool) && !(a is bool && b is bool))
            {
                c = ToNumber(a).CompareTo(ToNumber(b));
            }
            else if (a is bool && b is bool)
            {
                c = ((bool)a).CompareTo((bool)b);
            }
            else if (a is decimal || b is decimal)
            {
                decimal x;
                decimal y;
                if (TryNumber(a, out x) && TryNumber(b, out y))
                {
                    c = x.CompareTo(y);
                }
                else
                {
                    c = string.CompareOrdinal(ToText(a), ToText(b));
                }
            }
            else
            {
                c = string.CompareOrdinal(ToText(a), ToText(b));
            }
            switch (op)
            {
                case "=":
                case "==":
                    return c == 0;
                case "!=":
                case "<>":
                    return c != 0;
                case "<":
                    return c < 0;
                case ">":
                    return c > 0;
                case "<=":
                    return c <= 0;
                default:
                    return c >= 0;
            }
        }

        private static bool TryNumber(object v, out decimal d)
        {
            if (v is decimal)
            {
                d = (decimal)v;
                return true;
            }
            if (v is bool)
            {
                d = (bool)v ? 1 : 0;
                return true;
            }
            return decimal.TryParse(ToText(v), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }

        private static decimal ToNumber(object v)
        {
            decimal d;
            if (TryNumber(v, out d))
            {
                return d;
            }
            throw new FormatException("'" + ToText(v) + "' is not a number");
        }

        private static bool ToBool(object v)
        {
            if (v is bool)
            {
                return (bool)v;
            }
            if (v is decimal)
            {
                return (decimal)v != 0;
            }
            string s = ToText(v);
            return string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
        }

        private static string ToText(object v)
        {
            if (v == null)
            {
                return "";
            }
            if (v is decimal)
            {
                return ((decimal)v).ToString(CultureInfo.InvariantCulture);
            }
            if (v is bool)
            {
                return (bool)v ? "true" : "false";
            }
            return v.ToString();
        }
    }
}
