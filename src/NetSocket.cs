using UnityEngine;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// The game-server connection, a component on the "GUI_Mgr" object: one TCP stream of text lines.
/// Connecting waits at most one second; a background thread reads the reply lines into a queue,
/// and Update lets Net_ST take them, time out requests and deliver events once a frame.
/// Destroying the component closes the connection.
/// </summary>
public class NetSocket : MonoBehaviour
{
    private TcpClient m_client;
    private StreamWriter m_writer;
    private readonly ConcurrentQueue<string> m_lines = new ConcurrentQueue<string>();
    private volatile bool m_isOpen;

    internal bool IsOpen { get { return m_isOpen; } }

    internal bool Open(string _host, int _port)
    {
        Close();
        var _client = new TcpClient();
        try
        {
            if (!_client.ConnectAsync(_host, _port).Wait(1000))
            {
                _client.Close();
                return false;
            }
        }
        catch (Exception)
        {
            _client.Close();
            return false;
        }

        var _stream = _client.GetStream();
        m_client = _client;
        m_writer = new StreamWriter(_stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
        m_isOpen = true;
        var _reader = new StreamReader(_stream, Encoding.UTF8);
        new Thread(() =>
        {
            try
            {
                string _line;
                while ((_line = _reader.ReadLine()) != null) m_lines.Enqueue(_line);
            }
            catch (Exception)
            {
            }
            // Only the thread of the current connection may mark it closed.
            if (m_client == _client) m_isOpen = false;
        }) { IsBackground = true }.Start();
        return true;
    }

    internal void Send(string _line)
    {
        try
        {
            m_writer.WriteLine(_line);
        }
        catch (Exception)
        {
            Close();
        }
    }

    internal bool TryRead(out string _line)
    {
        return m_lines.TryDequeue(out _line);
    }

    internal void Close()
    {
        var _client = m_client;
        m_client = null;
        m_isOpen = false;
        if (_client != null) _client.Close();
        string _line;
        while (m_lines.TryDequeue(out _line)) { }
    }

    void Update()
    {
        Net_ST.I.Pump();
    }

    void OnDestroy()
    {
        Close();
    }
}
