/*
 * Builds a news item from a dynamic JSON object indexed by string keys. Id, title, body and date
 * are read unconditionally, while products, tags, images and the article URL are filled only when
 * their keys exist. Each product entry becomes a VCSContentProduct, and ToString writes every
 * field as a "key:value" line.
 */
using System;
using System.Collections.ObjectModel;

namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSNewsDetail
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Private setters plus creation at the start of the constructor keep these collections
        /// non-null even when their JSON keys are absent.
        /// </summary>
        public Collection<VCSContentProduct> Products { get; private set; }
        public Collection<string> Tags { get; private set; }
        public Collection<string> Images { get; private set; }
        public string ArticleUrl { get; set; }

        public VCSNewsDetail( dynamic json )
        {
            Products = new Collection<VCSContentProduct>();

            Tags = new Collection<string>();

            Images = new Collection<string>();

            // These four keys are read without a ContainsKey check, unlike the fields below.
            Id = (int)json[ "id" ];

            Title = (string)json[ "title" ];

            Body = (string)json[ "body" ];

            Date = (DateTime)json[ "date" ];

            if ( json.ContainsKey( "products" ) )
            {
                foreach ( var item in json[ "products" ] )
                {
                    Products.Add( new VCSContentProduct( item ) );
                }
            }

            if ( json.ContainsKey( "tags" ) )
            {
                foreach ( var item in json[ "tags" ] )
                {
                    Tags.Add( (string)item );
                }
            }

            if ( json.ContainsKey( "images" ) )
            {
                foreach ( var item in json[ "images" ] )
                {
                    Images.Add( (string)item );
                }
            }

            if ( json.ContainsKey( "article_url" ) )
            {
                ArticleUrl = (string)json[ "article_url" ];
            }
            else
            {
                // A missing article_url yields an empty string, not null.
                ArticleUrl = string.Empty;
            }
        }

        public override string ToString()
        {
            string result = "id:" + Id.ToString() + "\n";
            result += "title:" + Title + "\n";
            result += "body:" + Body + "\n";
            result += "date:" + Date.ToString() + "\n";
            // string.Join uses each product's ToString; an empty collection prints just
            // "products:".
            result += "products:" +
                       string.Join( ",", Products ) + "\n";
            result += "tags:" +
                       string.Join( ",", Tags ) + "\n";
            result += "images:" +
                       string.Join( ",", Images ) + "\n";
            // ArticleUrl can still be null through its public setter, which drops this line; an
            // empty string still prints "article_url:".
            if ( ArticleUrl != null )
            {
                result += "article_url:" + ArticleUrl + "\n";
            }
            return result;
        }
    }
}
