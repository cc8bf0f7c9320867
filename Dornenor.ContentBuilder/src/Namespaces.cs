// The form's using lines name these namespaces, but the content builder calls nothing in them:
// Dornenor.Allocator and Dornenor.Commands are parts of the game's core library whose stand-in
// (stubs/Dornenor) has no members there, and Dornenor.ContentBuilder.Helpers holds no file here.
// Declared empty so that the using lines resolve.
namespace Dornenor.Allocator { }
namespace Dornenor.Commands { }
namespace Dornenor.ContentBuilder.Helpers { }
