// Namespaces the supplementary validators and ExecutionPlanGenerator import and nothing in them
// uses: declared empty so their using directives resolve.
namespace Bratalin.Forms.FileSystem { }
namespace Bratalin.Validator.Chaining { }
namespace Bratalin.Validator.Config { }
namespace Bratalin.Validator.Diagnostics { }
namespace Bratalin.Validator.Error { }
namespace Bratalin.Validator.Filing { }
namespace Bratalin.Validator.General { }
namespace Bratalin.Validator.Interfaces { }
namespace Bratalin.Validator.Log { }
namespace Bratalin.Validator.Preparer { }
namespace Bratalin.Validator.Schemas { }
namespace Bratalin.Validator.Signing { }
namespace Bratalin.Validator.Utils { }
namespace Bratalin.Validator.Validation { }
