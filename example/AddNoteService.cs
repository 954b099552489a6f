using Velmeren.Framework.Context;
using Velmeren.Framework.Service;

namespace Velmeren.Example
{
    /// <summary>
    /// Adds the input's "text", when there is one, as a note, and answers with every note.
    /// </summary>
    public class AddNoteService : VelmerenAbstractService
    {
        public override void MainAction(VelmerenContext context, VelmerenServiceRequest request, VelmerenServiceResponce responce)
        {
            NoteDao dao = context.CreateDao<NoteDao>();
            dao.CreateTable();

            string text = request.Container.GetString("text");
            if (null != text) {
                dao.Insert(text);
            }

            responce.Container["notes"] = dao.SelectAll();
        }
    }
}
