// Stand-in for the Quasar engine (not served): Quasar.ContentPipeline (XmlSource) and Quasar.Shaders (shaders by name, blank).
using Quasar.Global;

namespace Quasar.ContentPipeline {
    public class XmlSource {
        public XmlSource() { }
        public XmlSource(string xmlCode) { XmlCode = xmlCode; }
        public string XmlCode { get; set; }
    }
}

namespace Quasar.Shaders {
    public class QuasarShader {
        public string Name { get; }
        public QuasarShader(string name) { Name = name; }
    }

    public static class ShaderManager {
        public static NamedStore<QuasarShader> Shaders { get; } = new NamedStore<QuasarShader>(n => new QuasarShader(n));
    }
}

// Namespaces named by using directives of the callers that host nothing here (a namespace needs a type to exist).
