using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;

internal sealed class StackTraceFormatter
{
    /// <summary>
    /// Recursive; each inner exception is one depth level deeper and indented four more spaces,
    /// e.g. depth 2 puts the header at 8 spaces and its frames at 12.
    /// </summary>
    public static string FormatException(Exception ex, int depth)
    {
        StringBuilder sb = new StringBuilder();

        // --- (typ wyjątku) – (komunikat wyjątku) ---
        StackTrace st = new StackTrace(ex, true);
        sb.AppendLine(String.Format("{2}--- {0} – {1} ---",
            ex.GetType().FullName,
            ex.Message,
            new string(' ', depth * 4)));

        // Wiersze na stos wywołań wyjątku:
        StackFrame[] frames = st.GetFrames();
        // GetFrames can return null when no frames were captured, in which case only the header is
        // written.
        if (frames != null)
        {
            foreach (StackFrame frame in frames)
            {
                sb.AppendLine(String.Format("{4}{0}.{1}({2}) wyst. w {3}",
                    StackTraceFormatter.GetDeclaringTypeName(frame),
                    frame.GetMethod().Name,
                    StackTraceFormatter.FormatParameters(frame),
                    StackTraceFormatter.FormatOffset(frame),
                    new string(' ', depth * 4 + 4)));
            }
        }

        if (ex.InnerException != null)
        {
            sb.Append(new string(' ', depth * 4 + 4));
            sb.Append("Treść wewnętrznego wyjątku:");
            sb.AppendLine();
            sb.Append(StackTraceFormatter.FormatException(ex.InnerException, depth + 1));
        }

        // Raw StackTrace is appended after the recursive inner-exception output, so it follows the
        // whole nested block.
        string trace = ex.StackTrace;
        if (trace != null && trace.Contains("System.Runtime.CompilerServices.TaskAwaiter.ThrowForNonSuccess"))
        {
            sb.AppendLine();
            sb.AppendLine(
                "Uwaga: najprawdopodobniej część przedstawionych tu informacji nie uwzględnia powyższego, złapanego/rzuconego wyjątku - dla lepszej wydajności kod .NET 4.5 i nowszych zakłada możliwe jego istnienie");
            sb.Append(trace);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Pobiera nazwę typu, w którym zadeklarowano metodę opisaną w obiekcie <see cref="StackFrame"/>
    /// </summary>
    /// <param name="frame">Obiekt z opisem metody</param>
    /// <returns>Nazwa typu metody</returns>
    public static string GetDeclaringTypeName(StackFrame frame)
    {
        MethodBase meth = frame.GetMethod();
        if (meth == null)
        {
            return "";
        }
        // ReflectedType can be null for global module methods; an empty string keeps the frame
        // line printable.
        Type type = meth.ReflectedType;
        if (type == null)
        {
            return "";
        }
        return type.FullName;
    }

    /// <summary>
    /// Pobiera listę parametrów metody w możliwie czytelnej postaci
    /// </summary>
    /// <param name="frame">Ramka stosu</param>
    /// <returns>Ciąg znaków z typami i nazwami parametrów</returns>
    public static string FormatParameters(StackFrame frame)
    {
        StringBuilder sb = new StringBuilder();
        // GetMethod is not null-checked here, unlike GetDeclaringTypeName.
        ParameterInfo[] pars = frame.GetMethod().GetParameters();
        for (int i = 0; i < pars.Length; ++i)
        {
            ParameterInfo par = pars[i];
            sb.Append(par.ParameterType.Name);
            sb.Append(' ');
            sb.Append(par.Name);
            // Parameters are separated by a comma with no space, e.g. "String s,Int32 n".
            if (i != pars.Length - 1)
            {
                sb.Append(',');
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Pobiera offset instrukcji MSIL, która stała się przyczyną wystąpienia wyjątku
    /// </summary>
    /// <param name="frame">Ramka stosu</param>
    /// <returns>Lokalizacja w formacie IL</returns>
    public static string FormatOffset(StackFrame frame)
    {
        // Hex offset padded to at least four digits, e.g. 0x1a gives "IL_001a"; longer offsets are
        // kept whole, e.g. "IL_12345".
        string ilOffset = frame.GetILOffset().ToString("x");
        string leadingZeroes = ilOffset.Length >= 4 ? string.Empty : new string('0', 4 - ilOffset.Length);
        return "IL_" + leadingZeroes + ilOffset;
    }
}
