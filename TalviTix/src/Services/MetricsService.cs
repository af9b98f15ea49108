/*
 * Forwards each tracked exception to App Center Crashes as a handled error, with no extra
 * properties.
 */
using System;
using Microsoft.AppCenter.Crashes;
using TalviTix.Infrastructure.Interfaces.Services;

namespace TalviTix.Services
{
    public class MetricsService : IMetricsService
    {
        public void TrackException(Exception exception)
        {
            Crashes.TrackError(exception);
        }
    }
}
