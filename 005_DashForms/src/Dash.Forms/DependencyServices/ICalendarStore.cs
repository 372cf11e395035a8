// ReSharper disable once CheckNamespace

using System.Collections.Generic;
using System.Threading.Tasks;
using Dash.Data.Models;
using Dash.Data.Models.Interfaces;
using Xamarin.Forms;

namespace Dash.Forms.DependencyServices
{
	/// <summary>
	/// Platform calendar access: list calendars, add events for segments to one calendar, or share
	/// the segments as an event. Every call is asynchronous.
	/// </summary>
	public interface ICalendarStore
	{
		Task<IEnumerable<Calendar>> GetCalendarsAsync(INavigation navigation);

		Task<bool> CreateCalendarEventsAsync(INavigation navigation, Calendar calendar, IEnumerable<ISegment> segmentList);

		Task<bool> ShareCalendarEventAsync(IEnumerable<ISegment> segmentList);
	}
}
