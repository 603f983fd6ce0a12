/*
 * Receiver contract for handling one message by its type code and parsed payload.
 */
using UnityEngine;

public interface MonoBehaviour_Event
{
    void Event( MSG_TYPE _msg_type, MSG_paser _msg );
}
