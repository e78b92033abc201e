/*
 * Data contract for a login form: product display name, current and stored profiles, a
 * profile-deleted event, and lists of users, data servers, databases and web service addresses.
 */
using System;
using System.Collections.Generic;

namespace Allabex.DwhCore.Interfaces
{
  public interface ILoginFormDataEx
  {
    string _DisplayProductName{ get; set; }
    event System.EventHandler ProfileDeleted;
    string _Profile { get; set;}
    string[][] _Profiles { get; set; }

    
    IEnumerable<string> _UsersList{get;set;}
    IEnumerable<string> _DataServersList{get;set;}
    IEnumerable<string> _DatabasesList{get;set;}
    IEnumerable<string> _WSAdressList{get;set;}
  }


}
