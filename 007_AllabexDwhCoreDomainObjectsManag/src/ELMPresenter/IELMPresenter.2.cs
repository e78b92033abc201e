using System;
using System.Data;
using Allabex.DwhCore.DomainObjectsManagers;

namespace Allabex.DwhCore.DomainObjectsManagers.ELMPresenter
{
    /// <summary>
    /// Event-log presenter: the settable properties act as filters and sorting, and Events holds
    /// the current page.
    /// </summary>
    interface IELMPresenter
    {
        string Username { get;  set; }
        string Obj { get;  set; }
        string Action { get;  set; }
        DateTime Periodstart { get;  set; }
        DateTime Periodend { get;  set; }
        string Pcname { get;  set; }
        string Message { get;  set; }
        byte? Eventtype { get;  set; }
        string Category { get;  set; }
        DataTable Events { get; }
        int RecInPage { get; }
        int PagesAvailable { get; }
        string SortColumn { get;  set; }
        bool SortAsc { get;  set; }
        void RefreshCategories();
        object CleanEvents();      
        /// <summary>
        /// Sets the page size and loads the first page; GetNextEvents then loads by page number.
        /// </summary>
        void GetFirstEvents(int recInPage);
        void GetNextEvents(int PageNo); 
        /// <summary>
        /// Overload that limits cleaning to the given period.
        /// </summary>
        object CleanEvents(DateTime pbegin, DateTime pend);

    }
}
