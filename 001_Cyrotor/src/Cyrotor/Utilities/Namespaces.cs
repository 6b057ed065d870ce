// Namespaces of the framework that the files import, though none of them uses a type from them
// (the galaxy encounter, quest and GUI files): declared here so that their using directives resolve.
namespace Cyrotor.Mathematics { }
namespace Cyrotor.Mathematics.Intersections { }
namespace Cyrotor.Reflection { }
namespace Cyrotor.Utilities.Commands { }
namespace Cyrotor.Utilities.Encoding { }
namespace Cyrotor.Utilities.Maps { }
namespace Cyrotor.Utilities.Maths { }
namespace Cyrotor.Utilities.Profiling { }
namespace Cyrotor.Utilities.Statistics { }
