using System.Windows.Controls;
using System.Device.Location;
using System.Windows;
using System.IO.IsolatedStorage;
using traffic4all.SearchServiceReference;
using System.ServiceModel;
using traffic4all.DebugCode;

namespace traffic4all.Controller
{
    /// <summary>
    /// this delegate is used for handling a finished search
    /// </summary>
    /// <param name="iSearchID"></param>
    public delegate void SearchFinishedHandler(int iSearchID);
}
