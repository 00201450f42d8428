// Stand-in for the maker's IDEA.MVVM wrapper: a label shown in a list, and the value it stands for.
namespace IDEA.MVVM
{
    public class ObjectWrapperModel
    {
        public ObjectWrapperModel(string name, object context)
        {
            Name = name;
            Context = context;
        }

        public string Name { get; }

        public object Context { get; }
    }
}
