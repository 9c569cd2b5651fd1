/*
 * Holds an ordered table that maps MicroPython error messages to child-friendly Chinese
 * explanations, plus two patterns that turn line references into Chinese. Each entry pairs a .NET
 * regular expression with a replacement string that uses $1-style group substitution, so captured
 * type names, counts or names carry into the message. The entries cover built-in Python errors,
 * parser errors, and custom "error1/error2" codes for robot commands such as run, light, show,
 * move and scan. A general catch-all pattern closes the table. Everything is static and is built
 * once with the class.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Patterns are not anchored, so each one can match anywhere in an error text. Specific entries
    /// come before the general ones that would also match them. For example, "'int' object is not
    /// callable" is listed ahead of the "'(\w+)' object is not callable" form, and the "(\w+)" Add
    /// entry comes ahead of the "(.+)" one. The last pattern, "(\w+)Error: (.*)", matches any word
    /// followed by "Error: " and replays it unchanged. For "NameError: name 'x' is not defined",
    /// group 1 is "x" and the result is "没有定义过 x". Most entries ignore case, but both
    /// NotImplementedError entries use RegexOptions.None. Most messages come in both "isn't" and
    /// "is not" forms.
    /// </summary>
    public class MicroPythonError
    {
        //使用列表保证顺序
        public static List<ErrorRegex> errorList = new List<ErrorRegex>
        {

            new ErrorRegex("ZeroDivisionError: integer division or modulo by zero",
                            "除数不能为0",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ZeroDivisionError: division by zero",
                            "除数不能为0",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ZeroDivisionError: divide by zero",
                            "除数不能为0",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: invalid syntax for integer with base 10",
                            "非数字的字符不能被转换成整数类型",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: invalid literal for int\\(\\) with base 10",
                            "非数字的字符不能被转换成整数类型",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: float: Argument: (.+) isn't number(数字)",
                            "数据类型错误, $1 不是一个数字",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: float: Argument: (.+) is not number(数字)",
                            "数据类型错误, $1 不是一个数字",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: don't know how to compare '(.+)' and '(.+)'",
                            "不能比较 '$1' 和 '$2'",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: (\\w+)\\(\\) arg is an empty sequence",
                            "$1() 命令的参数里是空的",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: unsupported types for __xor__: '(\\w+)', '(\\w+)'",
                            "'$1'、'$2' 这两种类型的数据不能进行运算",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: unsupported types for __truediv__: '(\\w+)', '(\\w+)'",
                            "'$1'、'$2' 这两种类型的数据不能进行运算",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: unsupported types for __mul__: '(\\w+)', '(\\w+)'",
                            "'$1'、'$2' 这两种类型的数据不能进行运算",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: unsupported types for __mod__: '(\\w+)', '(\\w+)'",
                            "'$1'、'$2' 这两种类型的数据不能进行运算",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: unsupported types for __lt__: '(\\w+)', '(\\w+)'",
                            "不能比较 '$1' 和 '$2' 这两种类型的数据",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: unsupported types for __gt__: '(\\w+)', '(\\w+)'",
                            "不能比较 '$1' 和 '$2 '这两种类型的数据",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: unsupported types for __and__: '(\\w+)', '(\\w+)'",
                            "'$1'、'$2' 这两种类型的数据不能进行运算",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: unsupported types for __add__: '(\\w+)', '(\\w+)'",
                            "加法不能用来加 '$1' 和 '$2' 这两种类型的内容",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: unsupported operand type\\(s\\) for Sub: '(.+)' and '(.+)'",
                            "$1 和 $2 这两种数据是不能减的",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: unsupported operand type\\(s\\) for FloorDiv: '(.+)' and '(.+)'",
                            "$1 和 $2 这两种数据不能进行除余运算",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: unsupported operand type\\(s\\) for Div: '(.+)' and '(.+)'",
                            "$1 和 $2 这两种数据是不能进行除法运算",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: unsupported operand type\\(s\\) for Add: '(\\w+)' and '(\\w+)",
                            "加法不能用来加 '$1' 和 '$2'",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: unsupported operand type\\(s\\) for Add: '(.+)' and '(.+)'",
                            "$1 和 $2 这两种数据是不能加的",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: unbound method wrapperFn\\(\\) must be called with (\\w+) instance as first argument \\(got str instance instead\\)",
                            "变量被赋值成了一个$1的命令，去检查上面的赋值语句，有没有忘写括号的命令",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: string indices must be integers",
                            "字符串的索引必须是整数",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: stop must be a integer",
                            "range()命令括号中的参数只能是整数",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: start must be a integer",
                            "range()命令括号中的参数只能是整数",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: list indices must be integers, not (\\w+)",
                            "列表的索引只能是整数, 而不能是 '$1'",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: list indices must be integers or slices, not (\\w+)",
                           "列表的索引只能是整数, 而不能是 '$1'",
                           RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: function takes (\\d+) positional arguments but (\\d+) were given",
                           "这个函数需要 $1 个参数, 但你写了 $2 个",
                           RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: cannot concatenate '(\\w+)' and '(\\w+)' objects",
                           "加法不能用来加 '$1' 和 '$2'",
                           RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: can't multiply sequence by non-int of type '(.+)",
                            "乘号后只能是整数, 不能是 '$1' ",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: can't convert (\\w+) to (\\w+)",
                            "无法把 '$1' 类型转化成 '$2' 类型。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: can't convert '(\\w+)' object to str implicitly",
                            "'$1' 不能和字符串进行运算哦",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: (\\w+)\\(\\) takes from (\\d+) to (\\d) positional arguments but (\\d+) were given",
                           "$1( ) 里可以写 $2 到 $3 个参数, 但你写了 $4 个",
                           RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: (\\w+)\\(\\) takes exactly (\\d+) positional argument\\(s\\) \\((\\d+) given\\)",
                            "$1( ) 里要写 $2 个参数, 但你写了 $3 个",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: (\\w+)\\(\\) takes between (\\d+) and (\\d+) positional argument\\(s\\) \\((\\d+) given\\)",
                            "$1( ) 里可以写 $2 到 $3 个参数, 但你写了 $4 个",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: (\\w+)\\(\\) takes (\\d+) positional arguments but (\\d+) were given",
                            "$1( ) 里要写 $2 个参数, 但你写了 $3 个",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: 'str' object isn't callable",
                            "字符串后面不能紧接着写小括号( )",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: 'str' object is not callable",
                            "字符串后面不能紧接着写小括号( )",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: 'list' object isn't callable",
                            "要使用列表的元素, 要使用[ ] 而不是( )",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: 'list' object is not callable",
                            "要使用列表的元素, 要使用[ ] 而不是( )",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: 'int' object isn't callable",
                            "数字后面不能紧接着写小括号( )",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: 'int' object is not callable",
                            "数字后面不能紧接着写小括号( )",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: '(\\w+)' object isn't callable",
                            "小括号( )一定要紧跟在命令后面, 但是前面是'$1'",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: '(\\w+)' object is not callable",
                            "小括号( )一定要紧跟在命令后面, 但是前面是'$1'",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: '(\\w+)' object cannot be interpreted as an integer",
                            "$1 不能当成整数使用",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: '(\\w+)' doesn't support indexing",
                            "中括号[ ]一定要紧跟在列表,字符串,字典后面, 但是前面是'$1'",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: '(\\w+)' does not support indexing",
                            "中括号[ ]一定要紧跟在列表,字符串,字典后面, 但是前面是'$1'",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: '(.+)' object isn't iterable",
                            "'$1' 是不可以遍历的",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: '(.+)' object is not iterable",
                            "'$1' 是不可以遍历的",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TokenError: EOF in multi-line statement",
                            "语法错误",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("SyntaxError: unexpected EOF while parsing",
                            "语法错误，不合法结束字符",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("SyntaxError: invalid syntax",
                            "出现语法错误，请检查一下代码的符号、缩进和字母拼写吧。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("SyntaxError: illegal expression for augmented assignment",
                            "不能这样使用 +=(或-=) 符号 ",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("SyntaxError: can't assign to operator",
                            "不能给表达式赋值",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("SyntaxError: can't assign to literal",
                            "不能给数字或字符串赋值",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("SyntaxError: can't assign to function call",
                            "不能给一个函数赋值",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("SyntaxError: can't assign to expression",
                            "不能给表达式、数字、字符串赋值",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("SyntaxError: can't assign to comparison",
                            "不能给表达式赋值",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("SyntaxError: bad token",
                            "语法错误",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("SyntaxError: bad input",
                            "语法错误",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("SyntaxError: '(.*)' outside function",
                            "$1 不能在函数外使用",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ParseError: bad token",
                            "语法错误",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ParseError: bad input",
                            "语法错误",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("NotImplementedError: (\\w+) isn't yet implemented",
                            "不支持 $1,未实现",
                            RegexOptions.None),

            new ErrorRegex("NotImplementedError: (\\w+) is not yet implemented",
                            "不支持 $1,未实现",
                            RegexOptions.None),

            new ErrorRegex("NameError: name '(\\w+)' isn't defined",
                            "没有定义过 $1",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("NameError: name '(\\w+)' is not defined",
                            "没有定义过 $1",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ModuleNotFoundError: No module named '(\\w+)'",
                            "找不到叫 $1 的库, 不能导入",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("IndexError: string index out of range",
                            "字符串的索引超过了索引范围",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("IndexError: list index out of range",
                            "列表的索引超过了索引范围",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("IndentationError: unindent doesn't match any outer indent level",
                            "没有正确的缩进",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("IndentationError: unindent doesn't match any outer indent ",
                            "没有正确的缩进",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("IndentationError: unindent does not match any outer indentation level",
                            "没有正确的缩进",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("IndentationError: unexpected indent",
                            "没有正确的缩进",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ImportError: No module named (\\w+)",
                            "找不到叫 $1 的库, 不能导入",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ImportError: no module named '(\\w+)'",
                            "没有找到 $1 这个模块",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ExternalError: TypeError: Cannot read property 'tp\\$call' of undefined",
                            "语法错误",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ExternalError: TypeError: Cannot read property 'ob\\$type' of undefined",
                            "没定义过的数据, 不能求出是什么类型",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ExternalError: TypeError: Cannot read property 'nb\\$positive' of undefined",
                            "语法错误",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ExternalError: TypeError: Cannot read property 'constructor' of undefined",
                            "本命令的括号中不能为空",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("AttributeError: '(\\w+)' object has no attribute '(\\w+)'",
                            "'$1' 没有 '$2' 命令",
                            RegexOptions.IgnoreCase),


            new ErrorRegex("TypeError: run error1",
                            "run()语句括号中第一个部分，需要输入控制的电机，'左' 代表左电机，'右' 代表右电机。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: run error1",
                            "run()语句括号中第一个部分，需要输入控制的电机，'左' 代表左电机，'右' 代表右电机。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: run error2",
                            "run()语句括号中第二个部分，需要输入设置的速度，范围-100到100。正数代表向前正转，负数代表反转，0代表停车。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: run error2",
                            "run()语句括号中第二个部分，需要输入设置的速度，范围-100到100。正数代表向前正转，负数代表反转，0代表停车。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: light error1",
                            "light()语句括号中第一个部分，需要输入要点亮的颜色，可选的颜色有 '红' '绿' '蓝' '黄' '紫' '白' '灰' '橙'，若输入 '无' 代表熄灭所有灯。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: light error1",
                            "light()语句括号中第一个部分，需要输入要点亮的颜色，可选的颜色有 '红' '绿' '蓝' '黄' '紫' '白' '灰' '橙'，若输入 '无' 代表熄灭所有灯。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: light error2",
                            "light()语句括号中第二个部分，需要输入要点亮的灯，可选的灯有 '左前' '右前' '右后' '左后', 若不输入这个部分代表控制全部灯。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: light error2",
                            "light()语句括号中第二个部分，需要输入要点亮的灯，可选的灯有 '左前' '右前' '右后' '左后', 若不输入这个部分代表控制全部灯。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: setBrightness error1",
                            "setBrightness()语句括号中需要输入车灯的亮度，可输入的范围是0到10，数值越大亮度越高。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: setBrightness error1",
                            "setBrightness()语句括号中需要输入车灯的亮度，可输入的范围是0到10，数值越大亮度越高。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: show error1",
                           "show()语句括号中需要输入显示的数字、英文字母或者显示的图案，输入英文或者图案需要字符串格式，可输入图案有 '笑' '哭' '上' '下' '左' '右' '对'  '错' '心' 9 种。",
                           RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: show error1",
                           "show()语句括号中需要输入显示的数字、英文字母或者显示的图案，输入英文或者图案需要字符串格式，可输入图案有 '笑' '哭' '上' '下' '左' '右' '对'  '错' '心' 9 种。",
                           RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: show error2",
                           "show()语句显示数字的范围是-9999999到9999999之间，目前超出了可显示的数字范围。",
                           RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: show error2",
                           "show()语句显示数字的范围是-9999999到9999999之间，目前超出了可显示的数字范围。",
                           RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: show error3",
                           "show()语句括号中需要输入显示的字符串格式长度最多8个。",
                           RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: show error3",
                           "show()语句括号中需要输入显示的字符串格式长度最多8个。",
                           RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: showPic error1",
                           "showPic()语句括号中需要输入一个5x5的二维数组，数组中每个数字代表点阵屏上相应的灯珠，当数字为1时代表点亮，为0时代表熄灭。",
                           RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: showPic error1",
                           "showPic()语句括号中需要输入一个5x5的二维数组，数组中每个数字代表点阵屏上相应的灯珠，当数字为1时代表点亮，为0时代表熄灭。",
                           RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: active error1",
                            "active()语句括号中需要输入氛围灯的效果，可输入的效果有 '呼吸灯' '流水灯' '动感灯' '温馨灯'。如果输入 '无' 代表关闭氛围灯。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: active error1",
                            "active()语句括号中需要输入氛围灯的效果，可输入的效果有 '呼吸灯' '流水灯' '动感灯' '温馨灯'。如果输入 '无' 代表关闭氛围灯。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: activeColor error1",
                            "activeColor()语句括号中第一个部分，需要输入氛围灯点亮的颜色，可选的颜色有 '红' '绿' '蓝'  '粉' '黄' '紫' '白' 灰' '橙'，若输入 '无' 代表熄灭氛围灯。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: activeColor error1",
                            "activeColor()语句括号中第一个部分，需要输入氛围灯点亮的颜色，可选的颜色有 '红' '绿' '蓝'  '粉' '黄' '紫' '白' 灰' '橙'，若输入 '无' 代表熄灭氛围灯。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: activeColor error2",
                            "activeColor()语句括号中第二个部分，需要输入要点亮的灯，可选的灯有 '左前' '右前' '右后' '左后', 若不输入这个部分代表控制全部灯。注意左前车灯下方位置的氛围灯为左前氛围灯，以此类推。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: activeColor error2",
                            "activeColor()语句括号中第二个部分，需要输入要点亮的灯，可选的灯有 '左前' '右前' '右后' '左后', 若不输入这个部分代表控制全部灯。注意左前车灯下方位置的氛围灯为左前氛围灯，以此类推。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: scan error1",
                            "scan()语句括号中第一个部分，需要输入1号传感器检测到的情况，可选的有 '白' 或者 '黑'。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: scan error1",
                            "scan()语句括号中第一个部分，需要输入1号传感器检测到的情况，可选的有 '白' 或者 '黑'。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: scan error2",
                            "scan()语句括号中第二个部分，需要输入2号传感器检测到的情况，可选的有 '白' 或者 '黑'。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: scan error2",
                            "scan()语句括号中第二个部分，需要输入2号传感器检测到的情况，可选的有 '白' 或者 '黑'。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: setScanNum error1",
                            "setScanNum()语句括号中第一个部分，需要输入设置的阈值，范围是0到1023。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: setScanNum error1",
                            "setScanNum()语句括号中第一个部分，需要输入设置的阈值，范围是0到1023。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: press error1",
                            "press()语句括号中第一个部分，需要输入检测的按钮，可选的有 'A' 和 'B'。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: press error1",
                            "press()语句括号中第一个部分，需要输入检测的按钮，可选的有 'A' 和 'B'。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: move error1",
                            "move()语句括号中第一个部分，需要输入运动的方向，可输入的内容为 '前' '后' '左' '右'。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: move error1",
                            "move()语句括号中第一个部分，需要输入运动的方向，可输入的内容为 '前' '后' '左' '右'。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("TypeError: move error2",
                            "move()语句括号中第二个部分，需要输入设置的速度，范围0到200。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("ValueError: move error2",
                            "move()语句括号中第二个部分，需要输入设置的速度，范围0到200。",
                            RegexOptions.IgnoreCase),

            new ErrorRegex("(\\w+)Error: (.*)",
                            "$1Error: $2",
                            RegexOptions.IgnoreCase),
        };

        public static ErrorRegex lineRegex = new ErrorRegex("line (\\d+)",
                                                            "第$1行",
                                                            RegexOptions.IgnoreCase);
        public static ErrorRegex mainLineRegex = new ErrorRegex("File \"main.py\", line (\\d+)",
                                                                "第$1行",
                                                                RegexOptions.IgnoreCase);
    }
}
