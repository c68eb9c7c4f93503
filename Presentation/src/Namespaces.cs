// Namespaces that the screens import but whose content is not part of this app; each holds only a marker.
namespace Presentation.Activities.Adjustments { internal static class Marker { } }
namespace Presentation.Activities.Counting { internal static class Marker { } }
namespace Presentation.Activities.DataEntry { internal static class Marker { } }
namespace Presentation.Activities.Maintenance { internal static class Marker { } }
namespace Presentation.Activities.Replication { internal static class Marker { } }
namespace Presentation.Helpers.Replication { internal static class Marker { } }
namespace Presentation.Extensions { internal static class Marker { } }
namespace Presentation.Interfaces { internal static class Marker { } }
