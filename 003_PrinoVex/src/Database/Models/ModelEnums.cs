namespace PrinoVex.Database.Models;

// Value types of model columns that no file declares; each holds the values the code names.

public enum AttendanceStatus
{
    Unknown
}

public enum ApplicationTheme
{
    Light
}

public enum AccentColor
{
    Blue
}

public enum ExecutionStatus
{
    Hidden
}

public enum SalesDataHistoryOperations
{
}
