/*
 * Serializable list of Open Graph gifts, each holding an object id, a title, a message and a data
 * string; Gifts stays null until it is assigned.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class FacebookGiftConfig
{
    public FacebookGiftConfig() { }

    public List<OpenGraphGift> Gifts { get; set; }
}

[Serializable]
public class OpenGraphGift
{
    public OpenGraphGift() { }

    public string ObjectId { get; set; }
    public string Title { get; set; }
    public string Message { get; set; }
    public string Data { get; set; }
}
