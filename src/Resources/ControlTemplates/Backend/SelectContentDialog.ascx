<%@ Control Language="C#" %>
<div class="selectContentDialog">
    <h3>Select a wiki</h3>
</div>
