// The map scripts' namespaces, which jobBoard and sCharacterInteraction name in using lines. The
// package types they use (PayloadObject, PayloadPickUpObject) are in the global namespace.
namespace alveNor.MapNamespace { }
namespace alveNor.sMap.Scripts { }
namespace sweatersDrive.sMap.Scripts { }
