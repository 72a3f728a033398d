/*
 * Gives every instance access to one static AppResources object through its Tr property.
 */
namespace DraraRio.PhotoStudio
{
    public class LocalizedStrings
    {
		private static AppResources tr = new AppResources();
    	public LocalizedStrings()
    	{

	    }

        public AppResources Tr { get { return tr; } }
    }
}
