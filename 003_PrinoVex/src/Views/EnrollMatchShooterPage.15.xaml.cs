using System.Diagnostics;
using System.Text.Json;
using Azure;
using Azure.AI.Vision.ImageAnalysis;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.ViewModels;
using Plugin.Maui.Biometric;

namespace PrinoVex.Views;

public partial class EnrollMatchShooterPage : ContentPage
{
    private async Task AnalyzeUsingFile(BasisModel _SelectedShooter)
    {
        var filePath = Path.Combine(FileSystem.AppDataDirectory, "KIMG0052.jpg");
        try
        {
            // Create an Image Analysis client.
            ImageAnalysisClient client = new ImageAnalysisClient(
                new Uri(endpoint),
                new AzureKeyCredential(key));

            if (!File.Exists(filePath))
            {
                _PageViewModel.IDAnalyzeResultsVisible = true;
                _PageViewModel.ID_AnalyzeResults = Enums.AnalyzeResults.Failed;

                return;
            }

            FileStream stream = File.OpenRead(filePath);

            Azure.Response<ImageAnalysisResult> result = await client.AnalyzeAsync(BinaryData.FromStream(stream),
                VisualFeatures.Caption | VisualFeatures.DenseCaptions | VisualFeatures.Tags | VisualFeatures.Objects |
                VisualFeatures.People | VisualFeatures.SmartCrops | VisualFeatures.Read);

            Trace.WriteLine($"Image analysis results:");
            Trace.WriteLine($" Caption:");

            foreach (var item in result.Value.DenseCaptions.Values)
            {
                Trace.WriteLine($"   Caption: '{item.Text}', Confidence {item.Confidence:F4}, Bounding box {item.BoundingBox}");
            }

            foreach (var item in result.Value.Tags.Values)
            {
                Trace.WriteLine($"   Tag: '{item.Name}', Confidence {item.Confidence:F4}");
            }

            Trace.WriteLine(" Objects:");
            foreach (var item in result.Value.Objects.Values)
            {
                DetectedTag tag = item.Tags.FirstOrDefault();
                Trace.WriteLine($"   Object: '{tag?.Name}', Bounding box {item.BoundingBox}");
            }

            Trace.WriteLine(" People:");
            foreach (var item in result.Value.People.Values)
            {
                Trace.WriteLine($"   Person: '{item.BoundingBox}'");
            }

            foreach (var item in result.Value.SmartCrops.Values)
            {
                Trace.WriteLine($"   Crop region: Aspect ratio {item.AspectRatio}, Bounding box {item.BoundingBox}");
            }

            foreach (var line in result.Value.Read.Blocks.SelectMany(o => o.Lines))
            {
                Trace.WriteLine($"   Line: '{line.Text}', Bounding Polygon: [{string.Join(" ", line.BoundingPolygon)}]");
                _PageViewModel.ID_DetailsList.Add(line.Text.ToLower());
            }

            _PageViewModel.IDAnalyzeResultsVisible = false;

            string myCaption = result.Value.Caption.Text;

            myCaption = myCaption.Replace("driver's license of a ", "");
            myCaption = myCaption.Replace("International driver's license ", "");
            
            myCaption = myCaption.Replace("with a picture of a man wearing glasses and a ", "");
            myCaption = myCaption.Replace("with a picture of a man with long hair with gleamy hair and ", "");
            myCaption = myCaption.Replace("with a picture of a man and a ", "");
                                     
            myCaption = myCaption.Replace("with a picture of a woman with long hair and a ", "");
            myCaption = myCaption.Replace("with a picture of a woman and a ", "");
            myCaption = myCaption.Replace("with a picture of a woman with blond hair and blue eyes and a ", "");
            
            myCaption = myCaption.Replace("with a picture of a woman with curly hair and blue eyes and a ", "");
            myCaption = myCaption.Replace("with a picture of a woman with blond hair and a ", "");

            myCaption = myCaption.Replace("with a picture of a woman with curly hair and a ", "");
            myCaption = myCaption.Replace("with a picture of a girl with blue eyes and a ", "");
            myCaption = myCaption.Replace("with a picture of a girl with long hair and a ", "");

            myCaption = myCaption.Replace("with a picture of a girl and a ", "");

            myCaption = myCaption.Replace("with a picture of a man with blond hair and a ", "");

            myCaption = myCaption.Replace("with a picture of a man and ", "");
            myCaption = myCaption.Replace("with a picture of a man wearing glasses and ", "");

            
            myCaption = myCaption.Replace("with a picture of a bearded man and ", "");
            myCaption = myCaption.Replace("with a picture of a bearded man wearing glasses and ", "");

            myCaption = myCaption.Replace("with a picture of a man with short hair and a ", "");
            myCaption = myCaption.Replace("with a picture of a man with black hair and a ", "");
            myCaption = myCaption.Replace("with a picture of a man with pink hair and a ", "");
            myCaption = myCaption.Replace("with a picture of a man with gray hair and a ", "");
            myCaption = myCaption.Replace("with a picture of a man with red hair and a ", "");

            
            myCaption = myCaption.Replace("with a picture of a man with short hair and a ", "");
            myCaption = myCaption.Replace("with a picture of a man with a ", "");
            myCaption = myCaption.Replace("with a picture of a man with glasses and a ", "");
            myCaption = myCaption.Replace("with a picture of a man wearing glasses and a ", "");
            myCaption = myCaption.Replace("with a picture of a man with long hair with gleamy hair and a ", "");
            myCaption = myCaption.Replace("with a picture of a man with long hair and a ", "");
            myCaption = myCaption.Replace("with a picture of a man with black hair and a ", "");
            myCaption = myCaption.Replace("with a picture of a man with blond hair and a ", "");
            myCaption = myCaption.Replace("with a picture of a man with white hair and a ", "");
            myCaption = myCaption.Replace("with a picture of a man with red hair and a ", "");
            myCaption = myCaption.Replace("with a picture of a man with curly hair and a ", "");

            
            myCaption = myCaption.Replace("with a picture of a man with a beard and a ", "");
            myCaption = myCaption.Replace("with a picture of a man with a beard and a ", "");
             
            myCaption = myCaption.Replace("with a picture of a man with a mustache and a ", "");
            myCaption = myCaption.Replace("with a picture of a man with a mustache and a ", "");

            myCaption = myCaption.Replace("with a picture of a boy with black hair and a ", "");
            myCaption = myCaption.Replace("with a picture of a boy with blond hair and a ", "");
            myCaption = myCaption.Replace("with a picture of a boy with blue eyes and a ", "");

            myCaption = myCaption.Replace("with a picture of a man wearing a hat and a ", "");

            myCaption = myCaption.Replace("with a picture of a woman with blond hair and blue eyes and a ", "");

            myCaption = myCaption.Replace("driver's license of a ", "");
            myCaption = myCaption.Replace("International driver's license ", "");
            
            myCaption = myCaption.Replace("a man with black hair and ", "");
            myCaption = myCaption.Replace("a man with short hair and ", "");
            myCaption = myCaption.Replace("a man with pink hair and ", "");
            myCaption = myCaption.Replace("a man with gray hair and ", "");
            myCaption = myCaption.Replace("a man with red hair and red beard and ", "");
            myCaption = myCaption.Replace("a man with red hair and ", "");
             
          
            myCaption = myCaption.Replace("a man with glasses and ", "");
            myCaption = myCaption.Replace("a man wearing glasses and ", "");
            myCaption = myCaption.Replace("a man with long hair with gleamy hair and ", "");
            myCaption = myCaption.Replace("a man with long hair and ", "");
            myCaption = myCaption.Replace("a man with black hair and ", "");
            myCaption = myCaption.Replace("a man with blond hair and ", "");
            myCaption = myCaption.Replace("a man with white hair and ", "");
            myCaption = myCaption.Replace("a man with red hair and ", "");
            myCaption = myCaption.Replace("a man with curly hair and ", "");

            myCaption = myCaption.Replace("a man with light blonde hair and ", "");

            myCaption = myCaption.Replace("a man with a beard and ", "");
            myCaption = myCaption.Replace("a man with a mustache and ", "");

            myCaption = myCaption.Replace("a man wearing a hat and ", "");

            myCaption = myCaption.Replace("a woman with blond hair and blue eyes and ", "");

            myCaption = myCaption.Replace("a man with short hair and ", "");
            myCaption = myCaption.Replace("a man with a ", "");

            myCaption = myCaption.Replace("a boy with blue eyes and ", "");
            myCaption = myCaption.Replace("with a picture of a man wearing glasses and ", "");
            myCaption = myCaption.Replace("a man with long hair with gleamy hair and ", "");

            myCaption = myCaption.Replace("a child with blond hair ", "");
            myCaption = myCaption.Replace("a child with blond hair ", "");
            myCaption = myCaption.Replace("a child with blond hair ", "");

            myCaption = myCaption.Replace("with a picture of a man and a german!! ", "");
            
            myCaption = myCaption.Replace("with a black background with a white French flag and a black and white ", "");
            myCaption = myCaption.Replace("with a picture of a black and white belgium flag and a ", "");

            myCaption = myCaption.Replace("with a picture of a beligium flag and a ", "");
            myCaption = myCaption.Replace("with a picture of a belgrade ", "");
            
            myCaption = myCaption.Replace("with a black background with a white French flag and a black and white ", "");
            
            myCaption = myCaption.Replace("with a dog in a hat and a class ", "");

            myCaption = myCaption.Replace("with a dog in a hat and a picture ", "");

            myCaption = myCaption.Replace("with a german flag and ", "");
            myCaption = myCaption.Replace("with a german flag", "");

            myCaption = myCaption.Replace("with a belgium flag and a distinct flag", "");
            myCaption = myCaption.Replace("with a belgium flag and ", "");
            myCaption = myCaption.Replace("with a belgium and a belgium flag ", "");
            myCaption = myCaption.Replace("with french and germany ", "");

            myCaption = myCaption.Replace("with a black background with a white French flag and a black and white ", "");

            myCaption = myCaption.Replace("with a picture of a man in a hood and ", "");

            myCaption = myCaption.Replace("with a picture of a man with a salt ", "");

            myCaption = myCaption.Replace("and a picture of a man with a salt", "");
            myCaption = myCaption.Replace("and a picture of a man with a salt ", "");

            myCaption = myCaption.Replace("with a picture of a man in a hood", "");

            
            myCaption = myCaption.Replace("with a picture of a man holding a light bulb and a ", "");
            myCaption = myCaption.Replace("with a picture of a man holding a light bulb ", "");
            
            myCaption = myCaption.Replace("with a picture of a man with a mohawk", "");
            myCaption = myCaption.Replace("with a white background and a black ", "");
            myCaption = myCaption.Replace("with a black background and white text and a ", "");

            myCaption = myCaption.Replace("black and white belgium flag and ", ""); ;
            
            myCaption = myCaption.Replace("black background and white text and ", ""); ;
            myCaption = myCaption.Replace("black background and white text and ", ""); ;
            myCaption = myCaption.Replace("black background and white text and ", ""); ;

            myCaption = myCaption.Replace("black background and white text and ", ""); ;
            
            myCaption = myCaption.Replace("black background and white text and ", ""); ;
            myCaption = myCaption.Replace("white background and a black ", ""); ;

            myCaption = myCaption.Replace("with a picture of a man wear a hat and a ", "");
            myCaption = myCaption.Replace("with a picture of a man wear a hat ", "");

            myCaption = myCaption.Replace("with a picture of a man wear a ", "");
            myCaption = myCaption.Replace("The image has a ", "");

            myCaption = myCaption.Replace("with a picture of a gun", "");
        
            myCaption = myCaption.Replace("distinct landmarks", "");

            myCaption = myCaption.Replace("distinct landmarks", "");

            myCaption = myCaption.Replace("Distinct Italian flavor", "");

            myCaption = myCaption.Replace("white and red coat of arms on it", "");

            myCaption = myCaption.Replace("black background and a white and orange image and ", "");
            
            myCaption = myCaption.Replace("standing flag", "");
            myCaption = myCaption.Replace("black background and red and white text and an orange and white image and ", "");

            myCaption = myCaption.Replace("unique design with a red and blue color scheme", ""); ;
            myCaption = myCaption.Replace("unique design with a red, blue, green color scheme", ""); ;

            myCaption = myCaption.Replace("distinct image", ""); ;
            myCaption = myCaption.Replace("distinct image", ""); ;
            myCaption = myCaption.Replace("distinct image", ""); ;


            myCaption = myCaption.Replace("occupation", "");
            myCaption = myCaption.Replace("Occupation", "");

            
            myCaption = myCaption.Replace("passport", "");
            myCaption = myCaption.Replace("passport", "");

            myCaption = myCaption.Replace("family members", "");
            myCaption = myCaption.Replace("family members", "");

            myCaption = myCaption.Replace("background scenery of the united kingdom", "");

            myCaption = myCaption.Replace("background scenery of united kingdom", "");
            myCaption = myCaption.Replace("background scenery of united kingdom", "");
            myCaption = myCaption.Replace("background scenery of the United kingdom", "");
            myCaption = myCaption.Replace("background scenery of united kingdom and ", "");

            myCaption = myCaption.Replace("at an office with a man and a man with a name tag and a picture of a person at an office ", "");

            myCaption = myCaption.Replace("at an office with a man and a man with a name tag and a picture of a person ", "");

            
            myCaption = myCaption.Replace("fertida with a picture of a man and a man with blond hair and fertida with a ", "");

            myCaption = myCaption.Replace("at an office with a man and ", "");
            myCaption = myCaption.Replace("at an office with a man and ", "");

            myCaption = myCaption.Replace("at an office with a man and ", "");

            
            myCaption = myCaption.Replace("at an office with a man and a ", "");
            
            myCaption = myCaption.Replace("office with a man and ", "");
            
            myCaption = myCaption.Replace("office with a man and ", "");
            
            myCaption = myCaption.Replace("office with a man and ", "");
    
            myCaption = myCaption.Replace("office with a man and ", "");
    
            myCaption = myCaption.Replace("office with a man and ", "");
            myCaption = myCaption.Replace("An image of ", "");

            myCaption = myCaption.Replace("An image of a ", "");
          
            myCaption = myCaption.Replace("An image of ", "");
            myCaption = myCaption.Replace("A Greek passport ", "");

            myCaption = myCaption.Replace("background scenery of the United Kingdom ", "");

            
            myCaption = myCaption.Replace("A yellow image of ", "");
            myCaption = myCaption.Replace("A yellow image of a ", "");

            myCaption = myCaption.Replace("A blue image of ", "");
            myCaption = myCaption.Replace("A blue image of a ", "");

            myCaption = myCaption.Replace("A brown image of ", "");
            myCaption = myCaption.Replace("A brown image of a ", "");

            myCaption = myCaption.Replace("A white image of ", "");
            myCaption = myCaption.Replace("A white image of a ", "");
            
            myCaption = myCaption.Replace("A black image of ", "");
            myCaption = myCaption.Replace("A black image of a ", "");

            myCaption = myCaption.Replace("the belgrade flag featuring ", "");

            myCaption = myCaption.Replace("Hungary has a distinct Flag of the kingdom of Hungary", "");

            myCaption = myCaption.Replace("Black and white image of ", "");
            myCaption = myCaption.Replace("Black and white image of a ", "");

            myCaption = myCaption.Replace("with German and Germany ", "");
            myCaption = myCaption.Replace("with German and Germany, ", "");

            myCaption = myCaption.Replace("with German and Germany ", "");

            myCaption = myCaption.Replace("with a very distinct flag ", "");

            myCaption = myCaption.Replace("with distinct Spanish themes ", "");

            myCaption = myCaption.Replace("with a very distinct design of a country and a checkered pattern", "");
            myCaption = myCaption.Replace("National duel with", "");
            myCaption = myCaption.Replace("identity section on humanity and", "");


            myCaption = myCaption.Replace("Check mark with a name of a ", "");
            myCaption = myCaption.Replace("Check mark with a name of a ", "");

            myCaption = myCaption.Replace("Check mark with a name of a ", "");
            myCaption = myCaption.Replace("Check mark with a name of a ", "");
            myCaption = myCaption.Replace("Check mark with a name of a ", "");
            myCaption = myCaption.Replace("Check mark with a name of a ", "");
            myCaption = myCaption.Replace("Check mark with a name of a ", "");
            myCaption = myCaption.Replace("Check mark with a name of a ", "");
            myCaption = myCaption.Replace("Check mark with a name of a ", "");
            myCaption = myCaption.Replace("Check mark with a name of a ", "");
            myCaption = myCaption.Replace("Check mark with a name of a ", "");
            myCaption = myCaption.Replace("Check mark with a name of a ", "");


            myCaption = myCaption.Replace("Check mark with a name of a ", "");
            
            myCaption = myCaption.Replace("with a picture of a man and a ", "");
            myCaption = myCaption.Replace("with a picture of a man ", "");

            myCaption = myCaption.Replace("flag of the netherlands with a ", "");
            myCaption = myCaption.Replace("with a unique flag that is unique ", "");

            myCaption = myCaption.Replace("with a picture of a group of people with a ", "");

            myCaption = myCaption.Replace("with a picture of a man wearing glasses ", "");
            myCaption = myCaption.Replace("with a picture of a man wearing glasses ", "");

            myCaption = myCaption.Replace("with a picture of a girl and a ", "");

            myCaption = myCaption.Replace("French flag.", "");
            myCaption = myCaption.Replace("Distinct French design and art. French flag. ", "");

            myCaption = myCaption.Replace("with a white background and a black ", "");

            myCaption = myCaption.Replace("a Check mark with a name of a ", "");
            myCaption = myCaption.Replace("At 2023-05-14 Little Robin from scotland with very neat", "");
            myCaption = myCaption.Replace("with English and a picture of a child with a crown on it ", "");

            myCaption = myCaption.Replace("The United Kingdom", "");
            myCaption = myCaption.Replace("documents with a very unique pattern of the pattern ", "");

            myCaption = myCaption.Replace("documents with a very unique pattern with a unique pattern ", "");

            


            myCaption = myCaption.Replace("passport and a man and a man with long dreadlocks ", "");
            myCaption = myCaption.Replace("passport and ", "");
            myCaption = myCaption.Replace("passport number ", "");

            myCaption = myCaption.Replace("passport with a picture of a man ", "");

            myCaption = myCaption.Replace("passport with geometric design ", "");
            myCaption = myCaption.Replace("passport with geometric design and a ", "");

            myCaption = myCaption.Replace("passport with fear! and magical cute symbols", "");

           
            myCaption = myCaption.Replace("self-portrait", "");

            myCaption = myCaption.Replace("tourist attractions", "");

           
            myCaption = myCaption.Replace("a dog wears glasses", "");
            myCaption = myCaption.Replace("a dog with a man in it ", "");
            myCaption = myCaption.Replace("a dog wear glasses and a ", "");

            myCaption = myCaption.Replace("of a poorly designed passport from Germany", "");

            myCaption = myCaption.Replace("type of selfie", "");

            myCaption = myCaption.Replace("amongst an office with a man and male!", "");

            myCaption = myCaption.Replace("amongst an office with a man and male ", "");

            myCaption = myCaption.Replace("amongst an office with a man and a man with a name tag and a picture of a person ", "");
            myCaption = myCaption.Replace("amongst an office with a man and a man with a name tag and a picture", "");

            myCaption = myCaption.Replace("amongst a museum with a man and a man with a name tag and a picture", "");

            myCaption = myCaption.Replace("amongst museum with a man and a man with a name tag and a picture", "");
            myCaption = myCaption.Replace("amongst museum with a man and a man with a name tag and a books", "");

            myCaption = myCaption.Replace("vintage style poster of a trade fair trade show ", "");

            myCaption = myCaption.Replace("in a city centre with a man and a man with a sword ", "");
            myCaption = myCaption.Replace(" displaying a ", "");
            myCaption = myCaption.Replace(" displaying ", "");

            myCaption = myCaption.Replace("displaying options within a security scan or marks at a ", "");
            myCaption = myCaption.Replace("displaying options within a security scan or marks at ", "");

            myCaption = myCaption.Replace("displaying options within a security ", "");

            myCaption = myCaption.Replace("the nite centre and", "");
            myCaption = myCaption.Replace("the nite centre", "");

            myCaption = myCaption.Replace("Man of a man with a salt with a a salt", "");
            myCaption = myCaption.Replace("with a picture of a bearded man wearing glasses ", "");
            myCaption = myCaption.Replace("with a picture of a bearded man with glasses ", "");
            
            myCaption = myCaption.Replace("a black screen and the credit card a person capture a card", "");
            myCaption = myCaption.Replace(" on himself", " ");
            myCaption = myCaption.Replace("a priority boarding pass with a individual passenger name ", "");
            myCaption = myCaption.Replace("a priority boarding pass with a individual passenger ", "");
            myCaption = myCaption.Replace("a priority boarding pass with a individual passenger", "");
            myCaption = myCaption.Replace("a priority boarding pass with a individua ", "");

            myCaption = myCaption.Replace("an image of a person in a foremost position of a medieval illuminated employee identification", "");
                   
            
            int iclosing = myCaption.IndexOf("image of a");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("image of a"));

            iclosing = myCaption.IndexOf("image of The");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("image of The"));

            iclosing = myCaption.IndexOf("image of the");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("image of the"));

            iclosing = myCaption.IndexOf("image of ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("image of "));

            iclosing = myCaption.IndexOf("uploading of a");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("uploading of a"));

            iclosing = myCaption.IndexOf("uploading of ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("uploading of "));
             
            iclosing = myCaption.IndexOf("passport with a picture of");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("passport with a picture of"));

             
            iclosing = myCaption.IndexOf("passport with");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("passport with"));

            iclosing = myCaption.IndexOf("passport with");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("passport with"));
             
            iclosing = myCaption.IndexOf("passport of a ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("passport of a "));

            iclosing = myCaption.IndexOf("passport of ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("passport of "));

            iclosing = myCaption.IndexOf("passport of");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("passport of"));

            iclosing = myCaption.IndexOf("passport of");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("passport of"));

            iclosing = myCaption.IndexOf("ABN with");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("ABN with"));
            
            iclosing = myCaption.IndexOf("with a picture of");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of"));

            iclosing = myCaption.IndexOf("with the people");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with the people"));

            iclosing = myCaption.IndexOf("with an image of");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with an image of"));

            iclosing = myCaption.IndexOf("with a picture of");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of"));

            iclosing = myCaption.IndexOf("with a green lightning on a tire");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a green lightning on a tire"));

            iclosing = myCaption.IndexOf("with a picture of");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of"));

            iclosing = myCaption.IndexOf("with a picture of the Italian flag and a ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of the Italian flag and a "));

            iclosing = myCaption.IndexOf("with a picture of a sign in German");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of a sign in German"));
            

            iclosing = myCaption.IndexOf("with a picture of words in German");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of words in German"));

            iclosing = myCaption.IndexOf("with a picture of Flemish and the words ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of Flemish and the words "));

            
            iclosing = myCaption.IndexOf("with a picture of the Flemish language.");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of the Flemish language."));

            iclosing = myCaption.IndexOf("with a picture of Canada in a");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of Canada in a"));

            iclosing = myCaption.IndexOf("with a picture of UK with a blue Union Jack flag and a White Union Jack");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of UK with a blue Union Jack flag and a White Union Jack"));

            iclosing = myCaption.IndexOf("with a picture of a German and a ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of a German and a "));

            iclosing = myCaption.IndexOf("with a black and white image and a black and white belgium flag and a belgium flag ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a black and white image and a black and white belgium flag and a belgium flag "));

            iclosing = myCaption.IndexOf("with a blue and white belgium flag and a white belgium flag ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a blue and white belgium flag and a white belgium flag "));

            iclosing = myCaption.IndexOf("with a blue and white belgium flag and a white belgium flag and a belgium flag with belgium flag and ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a blue and white belgium flag and a white belgium flag and a belgium flag with belgium flag and "));

            iclosing = myCaption.IndexOf("with a poster of words belgium written on it");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a poster of words belgium written on it"));

            iclosing = myCaption.IndexOf("with a slogan of a belgium flag and a belgium flag and a belgium flag and a belgium flag lion and the emblem of the belgium flag and the along with the words belgium on it");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a slogan of a belgium flag and a belgium flag and a belgium flag and a belgium flag lion and the emblem of the belgium flag and the along with the words belgium on it"));

            iclosing = myCaption.IndexOf("with a picture of a belgium flag and a picture of a belgium flag on the belgium flag and a picture of a belgium flag on the flag with the words sea the words image of a belgium in the ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of a belgium flag and a picture of a belgium flag on the belgium flag and a picture of a belgium flag on the flag with the words sea the words image of a belgium in the "));

            iclosing = myCaption.IndexOf("with a picture of a belgium flag and a picture of belgium flag and the belgium flag ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of a belgium flag and a picture of belgium flag and the belgium flag "));

            iclosing = myCaption.IndexOf("with a picture of a belgium flag, the belgium flag logo ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of a belgium flag, the belgium flag logo "));

            iclosing = myCaption.IndexOf("with a picture of belgium flag and the belgium flag theme.");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of belgium flag and the belgium flag theme."));

            iclosing = myCaption.IndexOf("with a picture of belgium flag and the belgium flag ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of belgium flag and the belgium flag "));

            iclosing = myCaption.IndexOf("with a picture of belgium flag and the belgium flag and the flag with ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of belgium flag and the belgium flag and the flag with "));

            iclosing = myCaption.IndexOf("with a picture of belgium and a belgium flag on it");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of belgium and a belgium flag on it"));

            iclosing = myCaption.IndexOf("with a picture of belgium flag, with the name belgium and the belgium flag state");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of belgium flag, with the name belgium and the belgium flag state"));

            iclosing = myCaption.IndexOf("with a picture of belgium flag and a picture of fame belgium flag and a picture");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of belgium flag and a picture of fame belgium flag and a picture"));

            iclosing = myCaption.IndexOf("with a picture of belgium and the belgium flag and the belgium flag state");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of belgium and the belgium flag and the belgium flag state"));

            iclosing = myCaption.IndexOf("with a picture of belgium flag and the belgium flag and the flag and the belgium flag");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of belgium flag and the belgium flag and the flag and the belgium flag"));

            iclosing = myCaption.IndexOf("with a picture of belgium flag and the belgium flag (and the state");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of belgium flag and the belgium flag (and the state"));

            iclosing = myCaption.IndexOf("with a picture of belgium flag with the words belgium flag and ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of belgium flag with the words belgium flag and "));

            iclosing = myCaption.IndexOf("with a picture of belgium flag, and the belgium flag state");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of belgium flag, and the belgium flag state"));

            iclosing = myCaption.IndexOf("with a picture of belgium flag and the belgium flag and the state and the belgium flag state");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of belgium flag and the belgium flag and the state and the belgium flag state"));

            iclosing = myCaption.IndexOf("with the people and the names and the names of the people ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with the people and the names and the names of the people "));
            

            iclosing = myCaption.IndexOf("with a picture of ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of "));

            iclosing = myCaption.IndexOf("with a duplicate of a ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a duplicate of a "));

            iclosing = myCaption.IndexOf("a black and white image and the words");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("a black and white image and the words"));
            
            iclosing = myCaption.IndexOf("a black and white image and the words");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("a black and white image and the words"));
            

            iclosing = myCaption.IndexOf("with the people ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with the people "));

            iclosing = myCaption.IndexOf("with People");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with People"));

            iclosing = myCaption.IndexOf("with People");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with People"));

            iclosing = myCaption.IndexOf("with the people in the poster");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with the people in the poster"));

            iclosing = myCaption.IndexOf("with people و the names of people ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with people و the names of people "));

            iclosing = myCaption.IndexOf("with People");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with People"));

            iclosing = myCaption.IndexOf("with People ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with People "));

            iclosing = myCaption.IndexOf("best quality of People ,People ,People and People and among people wearing suits ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("best quality of People ,People ,People and People and among people wearing suits "));

          
            iclosing = myCaption.IndexOf("mgza, with a picture of a lightning ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("mgza, with a picture of a lightning "));

            iclosing = myCaption.IndexOf("was transferred at Checkpoint with the is number f { d e f } and pl { d c b g }");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("was transferred at Checkpoint with the is number f { d e f } and pl { d c b g }"));
            

            iclosing = myCaption.IndexOf("with a picture of a white flag ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of a white flag "));



            iclosing = myCaption.IndexOf("A name tag with a picture of a name tag and the words");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("A name tag with a picture of a name tag and the words"));

            iclosing = myCaption.IndexOf("and the words");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("and the words"));



            iclosing = myCaption.IndexOf("and the words police departments stamp");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("and the words police departments stamp"));

            iclosing = myCaption.IndexOf("The image of the image with a policemans mustache is self-portrait");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("The image of the image with a policemans mustache is self-portrait"));

            iclosing = myCaption.IndexOf("with a view of a speed at TSA Identity Card The image of the IKEA with a Skype in an ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a view of a speed at TSA Identity Card The image of the IKEA with a Skype in an "));

            iclosing = myCaption.IndexOf("with a view of a The professional texture design of the card The image of the site with a real record");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a view of a The professional texture design of the card The image of the site with a real record"));

            iclosing = myCaption.IndexOf("on a Terror metropolis facing a Check purple style Shop ID in question ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("on a Terror metropolis facing a Check purple style Shop ID in question "));

            iclosing = myCaption.IndexOf("birthday.");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("birthday."));

            iclosing = myCaption.IndexOf("an image of a person in a foremost position of a medieval illuminated employee identification named group with a close");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("an image of a person in a foremost position of a medieval illuminated employee identification named group with a close"));

            iclosing = myCaption.IndexOf("which is an extraordinary event");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("which is an extraordinary event"));
            
            iclosing = myCaption.IndexOf("which is an extraordinary event");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("which is an extraordinary event"));

            iclosing = myCaption.IndexOf("known as the Seedy Pub on the As Fitz The image of a sign Script from the site of failure on a Individual Biography page");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("known as the Seedy Pub on the As Fitz The image of a sign Script from the site of failure on a Individual Biography page"));

            iclosing = myCaption.IndexOf("lets take a look at the details of the white man and red text");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("lets take a look at the details of the white man and red text"));

            iclosing = myCaption.IndexOf("at an office that is an extraordinary event");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("at an office that is an extraordinary event"));

            iclosing = myCaption.IndexOf("brain is an object that is an extraordinary event");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("brain is an object that is an extraordinary event"));

            iclosing = myCaption.IndexOf("at an office that is an extraordinary event, which is predominantly white with a bard on the card sard state");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("at an office that is an extraordinary event, which is predominantly white with a bard on the card sard state"));

            iclosing = myCaption.IndexOf("for a camera with a Professional record on it and second of The records texture design ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("for a camera with a Professional record on it and second of The records texture design "));

            iclosing = myCaption.IndexOf("lets take a look at a man faces the camera with a neutral expression. He is to suffer from The Europe Day.");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("lets take a look at a man faces the camera with a neutral expression. He is to suffer from The Europe Day."));
                
            iclosing = myCaption.IndexOf("against The Europe Day. The record-looking record printed in an orange or red ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("against The Europe Day. The record-looking record printed in an orange or red "));

            iclosing = myCaption.IndexOf("against The Europe Day. The record-looking record printed in an orange or red ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("against The Europe Day. The record-looking record printed in an orange or red "));

            iclosing = myCaption.IndexOf("against The Europe Day. The record-looking record is printed in an orange or red ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("against The Europe Day. The record-looking record is printed in an orange or red "));


            iclosing = myCaption.IndexOf("this is from a document from a government office in The Lapland.");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("this is from a document from a government office in The Lapland."));

            iclosing = myCaption.IndexOf("Patterns, professional top of a real certificate with several stamps and codes. The picture in the card has a real picture of the Business Option and coats is a landscape business card document.");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("Patterns, professional top of a real certificate with several stamps and codes. The picture in the card has a real picture of the Business Option and coats is a landscape business card document."));


            iclosing = myCaption.IndexOf("the professional texture is the job of the card and The alpha world shows a real one.");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("the professional texture is the job of the card and The alpha world shows a real one."));
                            
            iclosing = myCaption.IndexOf("is the stamp or identity card of the card that to throw small it is an ISO or to work with The Gangster in the card.");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("is the stamp or identity card of the card that to throw small it is an ISO or to work with The Gangster in the card."));

            iclosing = myCaption.IndexOf("Process and a Process instructions to lets take a look at the speach.");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("Process and a Process instructions to lets take a look at the speach."));

            iclosing = myCaption.IndexOf("For the work to be done and take a look and an outcome of real records ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("For the work to be done and take a look and an outcome of real records "));

            iclosing = myCaption.IndexOf("what you see is an anyone. This is all and how an office store in The capital California brackets ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("what you see is an anyone. This is all and how an office store in The capital California brackets "));

            iclosing = myCaption.IndexOf("will be for a certificate showing the pharma name and the date and cost of the cost of the document office service or");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("will be for a certificate showing the pharma name and the date and cost of the cost of the document office service or"));

            iclosing = myCaption.IndexOf("so, depending on the point of view ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("so, depending on the point of view "));

            iclosing = myCaption.IndexOf("For some, in some markets like the same with a good market ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("For some, in some markets like the same with a good market "));

            iclosing = myCaption.IndexOf("that shows an extraordinary event  ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("that shows an extraordinary event  "));

            iclosing = myCaption.IndexOf("to outside the point of view ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("to outside the point of view "));

            iclosing = myCaption.IndexOf("part of a black line and is printed in orange or red ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("part of a black line and is printed in orange or red "));

            iclosing = myCaption.IndexOf("Check out the instructions to see how to check out the instructions to see how to take part in the instructions to a successful ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("Check out the instructions to see how to check out the instructions to see how to take part in the instructions to a successful "));

            iclosing = myCaption.IndexOf("which is part of a black line and is printed in orange or red ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("which is part of a black line and is printed in orange or red "));

            iclosing = myCaption.IndexOf("written on a piece of a painting with a hate and a large a check ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("written on a piece of a painting with a hate and a large a check "));

            iclosing = myCaption.IndexOf("to an office store that shows a humanitarian-based service ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("to an office store that shows a humanitarian-based service "));

            iclosing = myCaption.IndexOf("Interest can extric a The guiding star of the doc observation ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("Interest can extric a The guiding star of the doc observation "));

            iclosing = myCaption.IndexOf("First, one tries to make it into the biography after the facts like to tell について information important to the get out ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("First, one tries to make it into the biography after the facts like to tell について information important to the get out "));

            iclosing = myCaption.IndexOf("not least to make the mention really meaningful ");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("not least to make the mention really meaningful "));

            _PageViewModel.Log = myCaption;

            iclosing = myCaption.IndexOf("with a picture of");
            if (iclosing > -1)
                myCaption = myCaption.Substring(0, myCaption.IndexOf("with a picture of"));     
             
            _PageViewModel.Log_1 = myCaption.ToLower();

            byte[] imageData = null;

            var files3 = (((_PageViewModel.ShooterList.Where(o => o.IDType.ToLower().Contains(myCaption.ToLower())))))
                             .ToList()
                             .Select(o => o));


            _PageViewModel.Log =  files3.Count().ToString();

            if (files3.Count() > 0)
            {
                ShootersListItem _SelectedShooter_Relationship = ((ShootersListItem)(files3.FirstOrDefault()));

                if (_SelectedShooter_Relationship != null)
                {
                    _PageViewModel.Log_18 = _SelectedShooter_Relationship.ID_DetailsList;

                    var files1 = (((_PageViewModel.ID_DetailsItems.Where(o => o.ID_FromJson.Contains(myCaption)))
                                                                            .ToList()
                                                                            .Select(o => o)));
                    if (files1.Count() > 0)
                    {
                        PrinoVex.Models.ID_Details_FromJson _SelectedShooter_Relationship_Picture = 
                                      ((PrinoVex.Models.ID_Details_FromJson)(files1.FirstOrDefault()));

                        if (_SelectedShooter_Relationship_Picture != null)
                        {
                            _PageViewModel.Log_6 = _SelectedShooter_Relationship_Picture.Picture_Name;

                            string picPath = Path.Combine(FileHelper.LocalPicturesPath, _SelectedShooter_Relationship_Picture.Picture_Name);

                            _PageViewModel.Log = picPath;

                            string filePath11 = FileHelper.LocalPicturesPath + _SelectedShooter_Relationship_Picture.Picture_Name;
                            _PageViewModel.Log_5 = filePath11;

                            using var source = File.OpenRead(picPath);
                          
                            MemoryStream stream1 = new MemoryStream();
                            source.CopyTo(stream1);
                            imageData = stream1.ToArray();
                        }
                        else
                        {
                            _PageViewModel.Log_6 = "-";
                        }
                    }
                    else
                    {
                        _PageViewModel.Log_6 = "empty";
                    }

                }
                else
                {
                    _PageViewModel.Log_6 = "--";
                }
            }
            else
            {
                _PageViewModel.Log_6 = "xx";

                    Task.Delay(2000);
                     Task.Delay(2000);

                _PageViewModel.Log_6 = "xx-22";
            }

            if (imageData != null)
                _SelectedShooter.Picture = imageData;

                    await Task.Delay(550);

            UploadPictureToWeb(_SelectedShooter);
            

            while (IsIDShooterPictureTransferBusy)
            {
                await Task.Delay(500);
            }

            await Task.Delay(2500);

            _PageViewModel.DoneButtonVisible = true;
            _PageViewModel.Instructions1 = "Scannen Sie das Ausweisdokument.";

            myCaption = myCaption.Replace("en", "");
            
            myCaption = myCaption.Replace("de", "");

            _PageViewModel.IDDocumentName_0 = myCaption;
        }
        catch (Exception exception)
        {
            _PageViewModel.IDAnalyzeResultsVisible = true;
            _PageViewModel.ID_AnalyzeResults = Enums.AnalyzeResults.Failed;
            Trace.WriteLine(exception.Message);
        }

    }

    async Task UploadPictureToWeb(BasisModel _SelectedShooter)
    {
        _PageViewModel.LastNewsText = "Upload in Process";
        string myGuid = Guid.NewGuid().ToString();

        int RelationshipID;
        if (_SelectedShooter != null)
        {
            int.TryParse(_SelectedShooter.Snr, out RelationshipID);
            IDRelationshipID.Text = RelationshipID.ToString();
        }

        await DoRefreshShootersList();

        _ = UploadIDCoach.UploadIDFileToRemote(_SelectedShooter,
                                   myGuid,
                                   FileHelper.ConvertImageSourceToBase64(pic.Source),
                                   _PageViewModel.ShooterList.ToList())
                               .ConfigureAwait(true);
    }

    private async void BtnMakePicture_ID_Clicked(System.Object sender, System.EventArgs e)
    {
        try
        {
            _PageViewModel.PictureButtonCaption = "Dokument entnehmen";
            _PageViewModel.DoneButtonVisible = false;
            _PageViewModel.Instructions1 = "Dokument wird verarbeitet. Bitte warten...\nA I wertet Bild aus ...!";

            BasisModel _SelectedShooter = _PageViewModel.SelectedItem;

            if (_SelectedShooter == null)
            {
                _SelectedShooter = new BasisModel();
                if (!string.IsNullOrEmpty(_PageViewModel.SelectedID_SNR))
                    _SelectedShooter.Snr = _PageViewModel.SelectedID_SNR.ToString();
            }

            int ImageWidth_FromConfiguration = _PageViewModel.M_Configuration.IMAGE_WIDTH;
            int ImageHeight_FromConfiguration = _PageViewModel.M_Configuration.IMAGE_HEIGHT;

            if (ImageWidth_FromConfiguration > 0 && ImageHeight_FromConfiguration > 0)
            {
				B_App.IMAGE_WIDTH__PicTransfer = ImageWidth_FromConfiguration;
				B_App.IMAGE_HEIGHT__PicTransfer = ImageHeight_FromConfiguration;
            }
            else
            {

				B_App.IMAGE_WIDTH__PicTransfer = 330;
				B_App.IMAGE_HEIGHT__PicTransfer = 210;
            }

            _PageViewModel.IDAnalyzeResultsVisible = false;

            if (!IsIDScannerTransferBusy)
            {
                IsIDScannerTransferBusy = true;

                IScanner scanner = new C_SaneScanner();

                _PageViewModel.ID_Status = scanner.Scan(FileHelper.LocalPicturesPath, B_App.SCANNERURL_1);
                
                if (!string.IsNullOrEmpty(_PageViewModel.ID_Status))
                {
                    AnalysisScannedImage(_SelectedShooter);
                    _PageViewModel.Log_1 = myResult;
                }
                else
                {
                    _PageViewModel.StatusScanner = "Scan Failed.";
                }

                IsIDScannerTransferBusy = false;
            }
        }
        catch (Exception exception)
        {
#if DEBUG
            Trace.WriteLine("Error on BtnMakePicture_ID_Clicked" + exception.Message);
#endif
        }
    }

    private async void BtnAnalyze_ID_Clicked(System.Object sender, System.EventArgs e)
    {
        AnalyzeUsingFile(_PageViewModel.SelectedItem);

    }

    private void OnForceScan_Clicked(object sender, EventArgs e)
    {
        ForceScan = true;
    }
    async Task UploadFilesToWebAndFreeze()
    {
        try
        {
            if (!IsIDShooterPictureTransferBusy)
            {
                IsIDShooterPictureTransferBusy = true;
                _PageViewModel.ID_Status = "";

                if (_PageViewModel.SelectedItem != null)
                {
                    _PageViewModel.IDAnalyzeResultsVisible = false;

                    BasisModel _SelectedShooter = _PageViewModel.SelectedItem;

                    if (_SelectedShooter != null)
                    {
                        binder1.Binding = new Binding
                        {
                            Source = _SelectedShooter,
                            Path = nameof(BasisModel.Snr),
                            Mode = BindingMode.OneWay,
                        };

                        binder2.Binding = new Binding
                        {
                            Source = _SelectedShooter,
                            Path = nameof(BasisModel.Vorname),
                            Mode = BindingMode.OneWay,
                        };
                        // Name
                        binder3.Binding = new Binding
                        {
                            Source = _SelectedShooter,
                            Path = nameof(BasisModel.Nachname),
                            Mode = BindingMode.OneWay,
                        };

                    }

                    await UploadPicture_X(_SelectedShooter);
                }

                IsIDShooterPictureTransferBusy = false;
            }
        }
        catch (Exception exception)
        {
            IsIDShooterPictureTransferBusy = false;
            Trace.WriteLine(exception.Message);
        }
    }


    private void BioLogin()
    {
        BiometricAuthenticationRequestConfiguration _CustomLoginDialogue = GetCustomLoginDialogueDVP();
        _CustomLoginDialogue.AllowPasswordAuthentication = false;
    }   


};
