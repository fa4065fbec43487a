namespace PhotoInsightCore.db
{
    public interface IDatabase
    {
        bool IsUpdating { get; }

        void Update(DatabaseOperation operation);

        /// <summary>Flags the rows below includedFolder, then runs a full update.</summary>
        void Update(string includedFolder);

        /// <summary>Flags every row, so that the next full update reads its shot date again.</summary>
        void ScheduleFullUpdate();
    }
}
