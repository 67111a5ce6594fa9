/*
 * Holds a socket event name and its data as serializable strings.
 */
using System;

[Serializable]
public class EventJson
{
    public string socketEvent;
    public string eventData;
}
