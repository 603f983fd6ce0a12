/// <summary>
/// Outcome of a server request, held in Net_ST.QueueObj.IsError: OK for a normal reply, ERROR for an
/// error reply (the MSG_TYPE says which) or for no reply at all (SOCKET_TIMEOUT).
/// </summary>
public enum IS_ERROR { OK, ERROR }
