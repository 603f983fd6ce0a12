using System.Text;

/// <summary>
/// Reads the tokens of a server reply. The text is the reply's fields joined by tabs, each field
/// escaped (\\, \t, \n, \r); NextToken returns the next field unescaped, or "" past the end.
/// GetText returns the unread rest as it is, so it can be saved and parsed again later.
/// </summary>
public class MSG_paser
{
    private readonly string m_text;
    private int m_pos;

    public MSG_paser(string _text, int _pos = 0)
    {
        m_text = _text ?? string.Empty;
        m_pos = _pos;
    }

    public string NextToken()
    {
        if (m_pos > m_text.Length) return string.Empty;
        int _end = m_text.IndexOf('\t', m_pos);
        if (_end < 0) _end = m_text.Length;
        string _field = m_text.Substring(m_pos, _end - m_pos);
        m_pos = _end + 1;
        return Unescape(_field);
    }

    public string GetText()
    {
        return m_pos < m_text.Length ? m_text.Substring(m_pos) : string.Empty;
    }

    public void Skip(int _count)
    {
        for (int i = 0; i < _count; i++) NextToken();
    }

    internal static string Unescape(string _field)
    {
        if (_field.IndexOf('\\') < 0) return _field;
        var _sb = new StringBuilder();
        for (int i = 0; i < _field.Length; i++)
        {
            char c = _field[i];
            if (c == '\\' && i + 1 < _field.Length)
            {
                c = _field[++i];
                c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
            }
            _sb.Append(c);
        }
        return _sb.ToString();
    }
}
