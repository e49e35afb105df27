/*
 * Maps one SYTAREX type row to SQLite through sqlite-net attributes. Members marked Ignore are
 * computed for display and never stored. ImageSource turns the stored Photo into a full path, and
 * SytarexCards fetches this type's cards from DatabaseEngine.Current on every read.
 */
#nullable enable
#pragma warning disable CS8618
using System;
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Helpers;
using SQLite;
using Path = System.IO.Path;

namespace PrinoVex.Database.Models;

[Table("SytarexTypes")]
public partial class SytarexTypes : ObservableObject
{
    [PrimaryKey]
    [AutoIncrement]
    public int ID { get; set; }
    /// <summary>
    /// Each new instance starts with a fresh Guid.
    /// </summary>
    public Guid RowGuid { get; set; } = Guid.NewGuid();

    public int Country_ID { get; set; }
    public string? SytarexType { get; set; }
    public string? SytarexTypeName { get; set; }
    public int? IsLosseKaart { get; set; }
    public string? Photo { get; set; }

    /// <summary>
    /// Starts as an empty collection that SytarexResults exposes; nothing in this class fills it.
    /// </summary>
    private ObservableCollection<SytarexResults>? Iccresults { get; set; } = [];

    [Ignore]
    public ObservableCollection<SytarexResults> SytarexResults => Iccresults!;

    /// <summary>
    /// This resolves relative to the current working directory and switches to Windows separators,
    /// so "img/sytarex.png" becomes "&lt;cwd&gt;\img\sytarex.png".
    /// </summary>
    [Ignore]
    public string ImageSource => string.IsNullOrWhiteSpace(Photo) ? string.Empty : Path.Combine(Directory.GetCurrentDirectory(), Photo.Replace("/", @"\"));

    /// <summary>
    /// Blocks on the async lookup with .Result and returns a new collection on each read; a null
    /// lookup gives an empty collection.
    /// </summary>
    [Ignore]
    public ObservableCollection<SytarexCards>? SytarexCards { get { var cards = DatabaseEngine.Current.SytarexCardsByTypeAsync(this.ID).Result;
        return cards is not null
            ? new ObservableCollection<SytarexCards>(cards)
            : new ObservableCollection<SytarexCards>(); } }
}
