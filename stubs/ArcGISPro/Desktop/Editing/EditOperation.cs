// Stand-in for ArcGIS Pro: an edit operation keeps its queued edits and runs them on Execute.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.Data;

namespace ArcGIS.Desktop.Editing
{
    public class EditOperation
    {
        public interface IEditContext
        {
            void Invalidate(Row row);
        }

        private sealed class EditContext : IEditContext
        {
            public void Invalidate(Row row) { }
        }

        private readonly List<Action> _edits = new List<Action>();

        public string Name { get; set; }
        public bool SelectNewFeatures { get; set; } = true;
        public bool IsSucceeded { get; private set; }
        public string ErrorMessage { get; private set; }

        public void Callback(Action<IEditContext> action, params Dataset[] datasets)
        {
            _edits.Add(() => action(new EditContext()));
        }

        /// <summary>Deletes the rows of the table with these object ids.</summary>
        public void Delete(Table table, IEnumerable<long> oids)
        {
            var ids = new HashSet<long>(oids);
            _edits.Add(() =>
            {
                var rows = new List<Row>();
                using (RowCursor cursor = table.Search(null, false))
                    while (cursor.MoveNext())
                        if (ids.Contains(cursor.Current.GetObjectID())) rows.Add(cursor.Current);
                foreach (Row row in rows) row.Delete();
            });
        }

        /// <summary>Runs the queued edits in order; the first failure stops it and gives ErrorMessage.</summary>
        public bool Execute()
        {
            try
            {
                foreach (Action edit in _edits) edit();
                IsSucceeded = true;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                IsSucceeded = false;
            }
            _edits.Clear();
            return IsSucceeded;
        }

        public Task<bool> ExecuteAsync() => Task.FromResult(Execute());
    }
}
