/*
 * Message severity levels in syslog order, Emergency being 0 and Debug 7, so a lower value means
 * more severe.
 */
using FluentFTP;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;
using System.ComponentModel.DataAnnotations;

namespace PrinoVex.Database;

public enum eMessageLevel { Emergency, Alert, Critical, Error, Warning, Notice, Informational, Debug }
