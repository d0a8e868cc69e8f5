// Stand-in for the Google Analytics V4 plug-in (GoogleAnalyticsV4.instance): keeps the hits it is given instead of sending them.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps every hit in lists a host or test can read; a new instance comes with each Engine.Reset.
/// </summary>
public class GoogleAnalyticsV4
{
    public sealed record Event(string Category, string Action, string Label, long Value);

    public sealed record Transaction(string TransactionID, string Affiliation, double Revenue, double Tax, double Shipping, string CurrencyCode);

    public sealed record Item(string TransactionID, string Name, string SKU, string Category, double Price, long Quantity, string CurrencyCode);

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void HookEngine()
    {
        Engine.Resetting += () => instance = new GoogleAnalyticsV4();
    }

    public static GoogleAnalyticsV4 instance { get; private set; } = new GoogleAnalyticsV4();

    /// <summary>Seconds between dispatches of the hits; nothing is dispatched here.</summary>
    public int dispatchPeriod = 5;

    /// <summary>"start" and "stop", in the order the sessions were started and stopped.</summary>
    public readonly List<string> Sessions = new List<string>();
    public readonly List<string> Screens = new List<string>();
    public readonly List<Event> Events = new List<Event>();
    public readonly List<Transaction> Transactions = new List<Transaction>();
    public readonly List<Item> Items = new List<Item>();

    public void StartSession()
    {
        Sessions.Add("start");
    }

    public void StopSession()
    {
        Sessions.Add("stop");
    }

    public void LogScreen(string _title)
    {
        Screens.Add(_title);
    }

    public void LogEvent(string _eventCategory, string _eventAction, string _eventLabel, long _value)
    {
        Events.Add(new Event(_eventCategory, _eventAction, _eventLabel, _value));
    }

    public void LogTransaction(string _transID, string _affiliation, double _revenue, double _tax, double _shipping, string _currencyCode)
    {
        Transactions.Add(new Transaction(_transID, _affiliation, _revenue, _tax, _shipping, _currencyCode));
    }

    public void LogItem(string _transID, string _name, string _sku, string _category, double _price, long _quantity, string _currencyCode)
    {
        Items.Add(new Item(_transID, _name, _sku, _category, _price, _quantity, _currencyCode));
    }
}
