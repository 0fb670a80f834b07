/*
 * Lets a user upload an image to a per-user folder in the site, preview it, and record its
 * relative URL in the ImageUpload table. The upload handler checks that the file's decoded format
 * matches its extension, saves it, and sets Image1.ImageUrl. The save handler reads that URL back
 * from Image1, so an upload must come first for it to have a path to store.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Configuration;
using System.IO;
using System.Data.SqlClient;
using System.Drawing.Imaging;

namespace SaveImage
{
    public partial class WebForm2 : System.Web.UI.Page
    {
        /// <summary>
        /// A connection is built for each page instance but opened and closed only in
        /// btnSave_Click.
        /// </summary>
        SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["CONN"].ConnectionString);
        string ImageStr, OldImg;
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Decodes the stream with System.Drawing and accepts it only when the decoder for the
        /// decoded format lists the given extension; a PNG stream passes with ".png" but fails with
        /// ".jpg".
        /// </summary>
        private static bool IsImageFile(Stream stream, string extension)
        {
            try
            {
                using (System.Drawing.Image img = System.Drawing.Image.FromStream(stream))
                {
                    ImageCodecInfo codec = ImageCodecInfo.GetImageDecoders().FirstOrDefault(c => c.FormatID == img.RawFormat.Guid);
                    // Decoder lists look like "*.JPG;*.JPEG"; trimming "*" leaves ".JPG", which is
                    // compared case-insensitively with the dotted extension from
                    // Path.GetExtension.
                    return codec != null && !string.IsNullOrEmpty(extension)
                        && codec.FilenameExtension.Split(';').Any(p => string.Equals(p.Trim().TrimStart('*'), extension, StringComparison.OrdinalIgnoreCase));
                }
            }
            catch (ArgumentException)
            {
                // Image.FromStream throws ArgumentException when the data cannot be decoded as an
                // image.
                return false;
            }
            finally
            {
                // Rewinds the stream so SaveAs writes the whole file rather than starting where
                // decoding stopped.
                stream.Position = 0;
            }
        }

        protected void btnUpload_Click(object sender, EventArgs e)
        {
            try
            {
                string FolderPath, DirPath, SavePath;
                if (FileUpload1.HasFile == true)
                {
                    string FileName = Path.GetFileName(FileUpload1.PostedFile.FileName);
                    if (!IsImageFile(FileUpload1.PostedFile.InputStream, Path.GetExtension(FileName)))
                    {
                        Label1.ForeColor = System.Drawing.Color.Red;
                        Label1.Text = "Application Error : The selected file is not a supported image.";
                        return;
                    }
                    // "Uploads" is joined to the user name with no separator, so an anonymous user
                    // gets plain "Uploads".
                    FolderPath = "Uploads" + this.Page.User.Identity.Name;
                    DirPath = Server.MapPath(FolderPath);
                    if (Directory.Exists(DirPath) == false)
                    {
                        Directory.CreateDirectory(DirPath);
                    }
                    SavePath = FolderPath + "/" + FileName;
                    // A file of the same name already in that folder is overwritten.
                    FileUpload1.PostedFile.SaveAs(Server.MapPath(SavePath));
                    Image1.ImageUrl = SavePath;
                }
            }
            catch (Exception ex)
            {

                Label1.ForeColor = System.Drawing.Color.Red;
                Label1.Text = "Application Error : " + ex.Message;
            }
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                con.Open();
                SqlCommand cmd1 = new SqlCommand("select Pictures from ImageUpload where Pictures=@Pictures ", con);
                cmd1.Parameters.AddWithValue("@Pictures", Image1.ImageUrl);
                SqlDataReader dr = cmd1.ExecuteReader();
                // A matching row means the path is already stored, so only an alert is shown and
                // nothing is inserted.
                if (dr.Read() == true)
                {
                    OldImg = dr["Pictures"].ToString();
                    if (OldImg == Image1.ImageUrl)
                    {
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('This Image Already Exist.');", true);
                    }

                }
                else
                {
                    // The reader is closed before the insert because an open reader keeps the
                    // connection busy for other commands.
                    dr.Close();
                    SqlCommand cmd = new SqlCommand("insert into ImageUpload values(@Pictures)", con);
                    cmd.Parameters.AddWithValue("@Pictures", Image1.ImageUrl);
                    cmd.ExecuteNonQuery();
                }

                con.Close();

            }
            catch (Exception ex)
            {

                Label1.ForeColor = System.Drawing.Color.Red;
                Label1.Text = "Application Error." + ex.Message;
                // Closes the connection when an error is thrown after it was opened.
                con.Close();

            }
        }
    }
}
